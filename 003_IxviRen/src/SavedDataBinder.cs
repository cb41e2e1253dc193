using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace IxviRen
{
    /// <summary>
    /// Lets BinaryFormatter read only the types that the parameter descriptor files (.param) and the
    /// backups (.sysaza) hold: a descriptor (IniFile) with its pages and parameters, and a backup
    /// (BackupData) with its values. A file naming any other type fails with a SerializationException.
    /// </summary>
    internal class SavedDataBinder : SerializationBinder
    {
        private static readonly Type[] _savedTypes = { typeof(BackupData), typeof(IniFile), typeof(IniFile.Status), typeof(PageInfo),
            typeof(DetParam), typeof(UserLevel), typeof(Color), typeof(Type), Type.GetType("System.UnitySerializationHolder"),
            typeof(List<DetParam>), typeof(List<PageInfo>), typeof(List<int>), typeof(List<ushort>),
            typeof(Dictionary<ushort, string>), typeof(KeyValuePair<ushort, string>), EqualityComparer<ushort>.Default.GetType() };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (Array.IndexOf(_savedTypes, type) < 0)
                throw new SerializationException("Unexpected type in the file: " + typeName);
            return type;
        }
    }
}
