using System;

namespace LorbeTec
{
    /// <summary>
    /// A Guid that writes itself as text, by default in the 32-digit "N" form.
    /// </summary>
    public class NewGuid
    {
        readonly Guid _guid;

        public NewGuid(Guid guid)
        {
            _guid = guid;
        }

        public static string ToString(Guid guid)
        {
            return new NewGuid(guid).ToString();
        }

        public string ToString(string format)
        {
            return _guid.ToString(format);
        }

        public override string ToString()
        {
            return ToString("N");
        }
    }
}
