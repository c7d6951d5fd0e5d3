using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;

/// <summary>
/// Serializes setting data into a proprietary format for writing to storage.
/// Stores a setting type id to help accumulate new setting data types
/// in a storage level agnostic manner.
/// </summary>
public static class SettingsSerializer
{
    // Deserializes the specified byte array to a dictionary of settings and returns the result
    public static Dictionary<string, SettingData> Deserialize(byte[] data)
    {
        // Format: an int32 count, then for each entry a string key, an int32 timestamp, a type
        // byte and the value. Truncated data, an unknown type or a duplicate key make the whole
        // call return null.
        MemoryStream dataStream = null;
        BinaryReader reader = null;

        try
        {
            dataStream = new MemoryStream(data);
            reader = new BinaryReader(dataStream);

            // Read the total entry count of the serialized data store
            var entryCount = reader.ReadInt32();
            // The count from the data is used as capacity. A negative count throws here and ends
            // in the null result.
            var settings = new Dictionary<string, SettingData>(entryCount);

            // Read all entries
            while (entryCount-- > 0)
            {
                var key = reader.ReadString();
                var timeStamp = reader.ReadInt32();
                var settingType = (SettingDataType)reader.ReadByte();
                object stringValue = null;

                switch (settingType)
                {
                    case SettingDataType.String:
                        stringValue = reader.ReadString();
                        break;

                    case SettingDataType.Float:
                        stringValue = reader.ReadSingle();
                        break;

                    case SettingDataType.Int32:
                        stringValue = reader.ReadInt32();
                        break;

                    default:
                        throw new NotSupportedException(string.Format(
                            "Key {0} contains an unsupprted value type, aborting operation", key));
                }

                // Add throws on a duplicate key, which discards the whole store rather than one
                // entry.
                settings.Add(key, new SettingData(stringValue, timeStamp));
            }

            return settings;
        }
        catch (Exception ex)
        {
            Log.Error(string.Empty, "Unable to serialize settings data: {0}", ex);
            return null;
        }
        finally
        {
            dataStream.DisposeSafely();
            reader.DisposeSafely();
        }
    }

    /// <summary>
    /// Strings are written length-prefixed by BinaryWriter, which is what ReadString expects. A
    /// type with no case below writes its type byte but no value, and Deserialize rejects such a
    /// type.
    /// </summary>
    public static byte[] Serialize(Dictionary<string, SettingData> settings)
    {
        MemoryStream dataStream = null;
        BinaryWriter writer = null;

        try
        {
            dataStream = new MemoryStream();
            writer = new BinaryWriter(dataStream);

            // Write the total number of settings as the first entry,
            // allowing later deserialization to know how many entries to
            // process in the data.
            writer.Write(settings.Count);

            // Write all settings
            foreach (var entry in settings)
            {
                // SettingData format:
                // 1. Setting key (string)
                // 2. Time stamp (int32)
                // 3. Setting type (byte)
                // 4. Setting value (any serializable primitive type)

                var settingType = entry.Value.SettingDataType;
                writer.Write(entry.Key);
                writer.Write(entry.Value.TimeStamp);
                writer.Write((byte)settingType);

                switch (settingType)
                {
                    case SettingDataType.Float:
                        writer.Write(entry.Value.TryGetValueAs(0.0f));
                        break;

                    case SettingDataType.Int32:
                        writer.Write(entry.Value.TryGetValueAs(0));
                        break;

                    case SettingDataType.String:
                        writer.Write(entry.Value.TryGetValueAs(string.Empty));
                        break;
                }
            }

            // Close flushes buffered writes. MemoryStream.ToArray still works after the stream is
            // closed.
            writer.Close();

            return dataStream.ToArray();
        }
        catch (Exception ex)
        {
            Log.Error(string.Empty, "Unable to serialize settings data: {0}", ex);
            return null;
        }
        finally
        {
            dataStream.DisposeSafely();
            writer.DisposeSafely();
        }
    }
}
