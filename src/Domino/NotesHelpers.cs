/*
 * Declares the COM interop types used to reach the Domino object model: a session interface whose
 * members are dispatched by DispId, and enums whose numeric values are passed to and read from
 * that library. TypeIdentifier and ComImport mark them as embedded interop types, matched to the
 * library's types by GUID and name rather than by assembly.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace Domino
{
    [TypeIdentifier("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.DB_TYPES")]
    public enum DB_TYPES
    {
        REPLICA_CANDIDATE = 1245,
        TEMPLATE_CANDIDATE = 1246,
        DATABASE = 1247,
        /// <summary>
        /// NOTES_DATABASE shares 1247 with DATABASE, so converting 1247 back to a name can yield
        /// either one.
        /// </summary>
        NOTES_DATABASE = 1247,
        TEMPLATE = 1248
    }

    /// <summary>
    /// The runtime binds COM objects to this interface through the Guid; UserName is the default
    /// member because it carries DispId(0).
    /// </summary>
    [ComImport]
    [DefaultMember("UserName")]
    [Guid("29131578-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface ISession
    {
        [DispId(1610743816)]
        bool ConvertMime { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743816)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743816)][param: In] set; }

        [DispId(0)]
        string UserName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1610743841)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        NotesDatabase GetDatabase([In][MarshalAs(UnmanagedType.BStr)] string pServer, [In][MarshalAs(UnmanagedType.BStr)] string pFile, [In] bool bCreateonfail = true);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743842)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDbDirectory GetDbDirectory([In][MarshalAs(UnmanagedType.BStr)] string pServer);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743845)]
        void Initialize([In][MarshalAs(UnmanagedType.BStr)] string pPassword = "");
    }

    [TypeIdentifier("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.IT_TYPE")]
    public enum IT_TYPE
    {
        /// <summary>
        /// These values are neither sequential nor ordered, so each must be kept exactly as written
        /// rather than renumbered.
        /// </summary>
        ERRORITEM = 256,
        UNAVAILABLE = 512,
        Text = 1280,
        NUMBERS = 768,
        DATETIMES = 1024,
        Names = 1074,
        Readers = 1075,
        Authors = 1076,
        RICHTEXT = 1,
        USERID = 1792,
        Formula = 1536,
        COLLATION = 2,
        NOTEREFS = 4,
        NOTELINKS = 7,
        ATTACHMENT = 1084,
        OTHEROBJECT = 1085,
        UNKNOWN = 0,
        ICON = 6,
        SIGNATURE = 8,
        USERDATA = 14,
        EMBEDDEDOBJECT = 1090,
        QUERYCD = 15,
        ACTIONCD = 16,
        ASSISTANTINFO = 17,
        VIEWMAPDATA = 18,
        VIEWMAPLAYOUT = 19,
        LSOBJECT = 20,
        HTML = 21,
        MIME_PART = 25,
        RFC822TEXT = 1282
    }

    [TypeIdentifier("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.MIME_ENCODING")]
    public enum MIME_ENCODING
    {
        /// <summary>
        /// The encodings run contiguously from 1725 to 1731.
        /// </summary>
        ENC_NONE = 1725,
        ENC_QUOTED_PRINTABLE = 1726,
        ENC_BASE64 = 1727,
        ENC_IDENTITY_7BIT = 1728,
        ENC_IDENTITY_8BIT = 1729,
        ENC_IDENTITY_BINARY = 1730,
        ENC_EXTENSION = 1731
    }
}
