/*
 * Holds one setting value, restricted to string, float or int, together with the UTC time in
 * seconds at which it was created or last set. Both the constructor and the Value setter reject
 * any other type with NotSupportedException.
 */
using System;
using ZensaLor;

public class SettingData
{

    public SettingData(object value) : this(value, EvlanixMath.GetUTCNowSeconds()) { }

    public SettingData(object value, int timeStamp)
    {
        ValidateSettingDataType(value);

        _value = value;
        TimeStamp = timeStamp;
    }

    public T TryGetValueAs<T>(T defaultValue)
    {
        // An int or float read as bool becomes true when nonzero, so 0.5f gives true and 0 gives
        // false. Any other type mismatch returns defaultValue.
        if (typeof(T) == typeof(bool) && !(Value is T) && (Value is int || Value is float))
        {
            return (T)(object)(Convert.ToSingle(Value) != 0);
        }

        if (!(Value is T))
        {
            return defaultValue;
        }

        return (T)Value;
    }

    public int TimeStamp { get; private set; }
    public object Value
    {
        get { return _value; }
        set
        {
            ValidateSettingDataType(value);
            _value = value;
            // Every successful assignment refreshes the timestamp, even when the new value equals
            // the old one.
            TimeStamp = EvlanixMath.GetUTCNowSeconds();
        }
    }
    /// <summary>
    /// The type is derived from Value on each read rather than stored.
    /// </summary>
    public SettingDataType SettingDataType { get { return GetSettingDataType(Value); } }
    private object _value;

    private void ValidateSettingDataType(object value)
    {
        if (GetSettingDataType(value) == SettingDataType.Unsupported)
        {
            throw new NotSupportedException(string.Format("{0} is not a supported SettingData type", value.GetType()));
        }
    }

    private SettingDataType GetSettingDataType(object value)
    {
        if (value is string)
        {
            return SettingDataType.String;
        }
        else if (value is float)
        {
            return SettingDataType.Float;
        }
        else if (value is int)
        {
            return SettingDataType.Int32;
        }
        return SettingDataType.Unsupported;
    }

    public override string ToString()
    {
        return string.Format("[SettingData: Type={0}, TimeStamp={1}, Value={2}]", Value.GetType().Name, TimeStamp, Value);
    }
}
