#region USING_DIRECTIVES

using System.Windows.Forms;

#endregion USING_DIRECTIVES

namespace IxviRen
{
    #region DetParamType DEF

    /// <summary>
    /// Lists the different types of parameters which are supported by this lib so far.
    /// </summary>
    public enum DetParamType : byte
    {
        type_uchar = 0,
        type_char,
        type_ushort,
        type_short,
        type_ulong,
        type_long,
        type_bit,
        type_uchar_array
    }

    #endregion DetParamType DEF

}
