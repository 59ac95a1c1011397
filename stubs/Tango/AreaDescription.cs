// Stand-in for Tango.AreaDescription (Google Tango Unity SDK, a phone AR service not available here): a learnt area
// (ADF), named by a UUID. Here an area description is the file persistentDataPath/Tango/<uuid>.json holding its metadata
// (uuid, name, date); SaveCurrent makes a new one with a new UUID. Safe to call from a worker thread (the game saves on one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Tango
{
    public class AreaDescription
    {
        /// <summary>An area description's metadata.</summary>
        public class Metadata
        {
            public string m_name;
            public DateTime m_dateTime;
        }

        public string m_uuid;

        public AreaDescription(string uuid)
        {
            m_uuid = uuid;
        }

        /// <summary>The folder holding the area descriptions.</summary>
        public static string Folder
        {
            get { return Path.Combine(Application.persistentDataPath, "Tango"); }
        }

        private string FilePath
        {
            get { return Path.Combine(Folder, m_uuid + ".json"); }
        }

        /// <summary>Saves the area learnt so far as a new area description (name empty, date now).</summary>
        public static AreaDescription SaveCurrent()
        {
            AreaDescription area = new AreaDescription(Guid.NewGuid().ToString());
            Metadata metadata = new Metadata();
            metadata.m_name = string.Empty;
            metadata.m_dateTime = DateTime.Now;
            return area.SaveMetadata(metadata) ? area : null;
        }

        /// <summary>The area description with that UUID, or null when there is none.</summary>
        public static AreaDescription ForUUID(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return null;
            }
            AreaDescription area = new AreaDescription(uuid);
            return File.Exists(area.FilePath) ? area : null;
        }

        /// <summary>Every stored area description, by UUID order (empty when there is none).</summary>
        public static AreaDescription[] GetList()
        {
            if (!Directory.Exists(Folder))
            {
                return new AreaDescription[0];
            }
            string[] files = Directory.GetFiles(Folder, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            AreaDescription[] list = new AreaDescription[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                list[i] = new AreaDescription(Path.GetFileNameWithoutExtension(files[i]));
            }
            return list;
        }

        /// <summary>The stored metadata, or null when the file is missing or unreadable.</summary>
        public Metadata GetMetadata()
        {
            try
            {
                Dictionary<string, string> data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                Metadata metadata = new Metadata();
                string value;
                metadata.m_name = data.TryGetValue("name", out value) ? value : string.Empty;
                metadata.m_dateTime = data.TryGetValue("dateTime", out value)
                    ? DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind)
                    : DateTime.MinValue;
                return metadata;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SaveMetadata(Metadata metadata)
        {
            if (metadata == null)
            {
                return false;
            }
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data["uuid"] = m_uuid;
                data["name"] = metadata.m_name ?? string.Empty;
                data["dateTime"] = metadata.m_dateTime.ToString("o");
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                File.Delete(FilePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
