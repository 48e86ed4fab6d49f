/*
 * Holds two static string fields, one copied from the nested struct's readonly field and one null.
 */
namespace msclr
{
    using System;

    internal struct _detail_class
    {
        public static String _safe_true = _detail_class.dummy_struct.dummy_string;
        public static String _safe_false = null;

        public struct dummy_struct
        {
            public static readonly String dummy_string = "";
        }
    }
}
