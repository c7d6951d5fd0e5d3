/*
 * Saves and reads settings as raw bytes; Setup takes an external-update callback.
 */
using System;

public interface ISettingsStorageHandler
{
    void Setup(Action storeUpdatedExternallyCallback);
    void Teardown();
    void SaveData(byte[] data);
    byte[] ReadData();
}
