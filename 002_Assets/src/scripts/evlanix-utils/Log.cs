/// <summary>
/// The following is a simple to use logging system.
/// Example:
/// Log.Debug(this, "This is message {0} and the number is {1}", someString, someInt);
/// </summary>
public static class Log {
  /// <summary>
  /// CoroutineManager is initialized first because every log call queries its IsInBackgroundThread.
  /// The level and handler are assigned before the closing Log.Debug call, which writes through
  /// that handler.
  /// </summary>
  static Log () {
    ZensaLor.CoroutineManager.Initialize();

    // Debug builds and the editor use the development level; every other build uses the production
    // level.
    _currentLogLevel = (UnityEngine.Debug.isDebugBuild || UnityEngine.Application.isEditor) ?
      SylatroConfiguration.LOG_LEVEL_DEVELOPMENT : SylatroConfiguration.LOG_LEVEL_PRODUCTION;

    _iLogHandler = SylatroConfigurationAndroid.GetLogHandler();

    Log.Debug(_iLogHandler, "Loaded log handler of type {0} and logging at level {1}", _iLogHandler.GetType().Name, _currentLogLevel);
  }


  /// <summary>
  /// Public wrapper that discards the resolved type; a null object is checked as the Log type
  /// itself.
  /// </summary>
  public static bool IsLoggingEnabledForClass (object obj) {
    System.Type classType = null;
    return IsLoggingEnabledForClass(obj, out classType);
  }

  private static bool IsLoggingEnabledForClass (object obj, out System.Type classType) {
    classType = obj != null ? obj.GetType() : typeof(Log);
    return LoggableClassTypes.CanLogForClass(classType);
  }

  /// <summary>
  /// Disabled blocks every message; otherwise a message passes when the current level's integer
  /// value is no greater than the requested level's.
  /// </summary>
  private static bool CanLogForLevel (LogLevel requestedLogLevel) {
    if (_currentLogLevel == LogLevel.Disabled) {
      return false;
    }

    return (int)_currentLogLevel <= (int)requestedLogLevel;
  }


	/// <summary>
	/// Both the level check and the per-class filter must pass; the printed class name is the
	/// caller object's runtime type, or Log when the caller is null.
	/// </summary>
	public static void Debug (object callingClass, object message) {
    System.Type classType = null;
		if ( Log.CanLogForLevel(LogLevel.Debug) && Log.IsLoggingEnabledForClass(callingClass, out classType) ) {
      // Background-thread messages get a BG prefix and never carry the frame count and time, even
      // when LOG_TIME is on; on the main thread LOG_TIME prepends frameCount and
      // realtimeSinceStartup.
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogDebug(string.Format("BG - {0}: {1}", classType.Name, message));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogDebug(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, message));
      }
      else
      {
				_iLogHandler.LogDebug(string.Format("{0}: {1}", classType.Name, message));
			}
		}
	}

  /// <summary>
  /// message is a composite format string filled from args by string.Format, so a placeholder with
  /// no matching argument throws FormatException instead of logging.
  /// </summary>
  public static void Debug (object callingClass, string message, params object[] args) {
    System.Type classType = null;
    if ( Log.CanLogForLevel(LogLevel.Debug) && Log.IsLoggingEnabledForClass(callingClass, out classType) ) {
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogDebug(string.Format("BG - {0}: {1}", classType.Name, string.Format(message, args)));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogDebug(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, string.Format(message, args)));
      }
      else
      {
				_iLogHandler.LogDebug(string.Format("{0}: {1}", classType.Name, string.Format(message, args)));
			}
		}
	}


  /// <summary>
  /// Same flow as Debug, gated on the Warning level and sent to LogWarning.
  /// </summary>
  public static void Warning (object callingClass, object message) {
    System.Type classType = null;
    if ( Log.CanLogForLevel(LogLevel.Warning) && Log.IsLoggingEnabledForClass(callingClass, out classType) ) {
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogWarning(string.Format("BG - {0}: {1}", classType.Name, message));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogWarning(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, message));
      }
      else
      {
				_iLogHandler.LogWarning(string.Format("{0}: {1}", classType.Name, message));
			}
		}
	}

  public static void Warning (object callingClass, string message, params object[] args) {
    System.Type classType = null;
    if ( Log.CanLogForLevel(LogLevel.Warning) && Log.IsLoggingEnabledForClass(callingClass, out classType) ) {
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogWarning(string.Format("BG - {0}: {1}", classType.Name, string.Format(message, args)));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogWarning(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, string.Format(message, args)));
      }
      else
      {
				_iLogHandler.LogWarning(string.Format("{0}: {1}", classType.Name, string.Format(message, args)));
			}
		}
	}


  /// <summary>
  /// Errors skip the per-class filter, so LoggableClassTypes cannot silence them; only the level
  /// check applies.
  /// </summary>
  public static void Error (object callingClass, object message) {
    if ( Log.CanLogForLevel(LogLevel.Error) ) {
			System.Type classType = callingClass != null ? callingClass.GetType() : typeof(Log);
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogError(string.Format("BG - {0}: {1}", classType.Name, message));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogError(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, message));
      }
      else
      {
				_iLogHandler.LogError(string.Format("{0}: {1}", classType.Name, message));
			}
		}
	}

  public static void Error (object callingClass, string message, params object[] args) {
    if ( Log.CanLogForLevel(LogLevel.Error) ) {
			System.Type classType = callingClass != null ? callingClass.GetType() : typeof(Log);
      if (ZensaLor.CoroutineManager.IsInBackgroundThread)
      {
        _iLogHandler.LogError(string.Format("BG - {0}: {1}", classType.Name, string.Format(message, args)));
      }
      else if (SylatroConfiguration.LOG_TIME)
      {
        _iLogHandler.LogError(string.Format("{0} - {1} {2}: {3}", UnityEngine.Time.frameCount, UnityEngine.Time.realtimeSinceStartup, classType.Name, string.Format(message, args)));
      }
      else
      {
				_iLogHandler.LogError(string.Format("{0}: {1}", classType.Name, string.Format(message, args)));
			}
		}
	}


  /// <summary>
  /// Assigned once in the static constructor; every log path writes through this handler.
  /// </summary>
  private static ILogHandler _iLogHandler = null;
  /// <summary>
  /// Fixed at startup by build type; nothing in this class changes it afterwards.
  /// </summary>
  private static LogLevel _currentLogLevel;
}
