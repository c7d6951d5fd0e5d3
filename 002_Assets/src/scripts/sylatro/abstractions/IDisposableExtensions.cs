/*
 * Disposes the object when it is not null, swallowing any exception Dispose throws.
 */
using UnityEngine;
using System;

public static class IDisposableExtensions
{
  public static void DisposeSafely(this IDisposable disposable)
  {
    try
    {
      if (disposable != null)
      {
        disposable.Dispose();
      }
    }
    catch (Exception)
    {

    }
  }
}
