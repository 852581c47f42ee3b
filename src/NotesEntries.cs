/*
 * Declares the entry points of the native nnotes.dll library as static extern methods, together
 * with flag and status constants that are passed to or compared with them. Database, note,
 * ID-table and conversion-control handles are carried as UInt32, and most calls return a UInt16
 * status code that callers compare with NOERROR. TIMEDATE values are passed as an 8-byte ulong, so
 * TimeConstant, OSCurrentTIMEDATE and NSFDbGetModifiedNoteTable can fill and exchange the same
 * value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LotusNotesAgent
{
    public class NotesEntries
    {
        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFDbOpen(string path, ref UInt32 hDb);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFDbClose(UInt32 hDb);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NotesInitExtended(Int32 argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteOpen(UInt32 db_handle, UInt32 nid, UInt32 flags, ref UInt32 hNote);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteOpenExt(UInt32 hDb, UInt32 nid, UInt32 flags, ref UInt32 hNote);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteClose(UInt32 hNote);
        
        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteHasMIMEPart(UInt32 hNote);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteHasMIME(UInt32 hNote);

        [DllImport("nnotes.dll")]
        public static extern UInt16 MMCreateConvControls(ref UInt32 phCC);

        [DllImport("nnotes.dll")]
        public static extern void MMSetMessageContentEncoding(UInt32 hCC, UInt16 flag);

        [DllImport("nnotes.dll")]
        public static extern UInt16 MIMEConvertCDParts(UInt32 hNote, UInt16 bcanon, UInt16 bisMime, UInt32 hCC);
        
        [DllImport("nnotes.dll")]
        public static extern UInt16 MMDestroyConvControls(UInt32 hCC);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteUpdate(UInt32 hNote, UInt16 flags);

        [DllImport("nnotes.dll")]
        public static extern UInt16 IDIsPresent(UInt32 hTable, UInt32 id);

        [DllImport("nnotes.dll")]
        public static extern UInt32 IDEntries(UInt32 hID);
        
        [DllImport("nnotes.dll")]
        public static extern UInt16 IDDestroyTable(UInt32 hID);
        
        /// <summary>
        /// Unlike the other calls, this returns bool, but the first parameter is still a UInt16
        /// flag, so callers pass the TRUE or FALSE constants below.
        /// </summary>
        [DllImport("nnotes.dll")]
        public static extern bool IDScan(UInt32 hID, UInt16 first, ref UInt32 retID);

        [DllImport("nnotes.dll")]
        public static extern UInt16 OSMemFree(UInt32 h);

        /// <summary>
        /// until is passed by ref and is written by the native call, while since is passed by
        /// value; noteclass and hID follow the same UInt16/UInt32 conventions as the other calls.
        /// </summary>
        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFDbGetModifiedNoteTable(UInt32 hDb, UInt16 noteclass, ulong since, ref ulong until, ref UInt32 hID);
        
        [DllImport("nnotes.dll")]
        public static extern void TimeConstant(UInt16 type, ref ulong ptd);

        [DllImport("nnotes.dll")]
        public static extern void OSCurrentTIMEDATE(ref ulong current);

        /// <summary>
        /// The native side writes into retPathName, so the StringBuilder must be created with
        /// enough capacity before the call.
        /// </summary>
        [DllImport("nnotes.dll")]
        public static extern UInt16 OSPathNetConstruct(string portName, string serverName, string fileName, StringBuilder retPathName);

        /// <summary>
        /// bufferLen tells the native side how much room message has, so it should not exceed the
        /// StringBuilder's capacity.
        /// </summary>
        [DllImport("nnotes.dll")]
        public static extern UInt16 OSLoadString(uint hNote, UInt16 status, StringBuilder message, UInt16 bufferLen);

        /// <summary>
        /// The item name's length is passed separately in nlen rather than worked out from the
        /// string.
        /// </summary>
        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFItemDelete(UInt32 hNote, string iname, UInt16 nlen);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteIsSignedOrSealed(UInt32 hNote, ref UInt16 isSigned, ref UInt16 isSealed);

        [DllImport("nnotes.dll")]
        public static extern UInt16 NSFNoteDecrypt(UInt32 hNote, UInt16 flags, ref ENCRYPTION_KEY key);

        public static UInt32 OPEN_RAW_RFC822_TEXT = 0x1000000;
        public static UInt32 OPEN_RAW_MIME_PART = 0x2000000;
        /// <summary>
        /// Both raw-open bits combined: 0x1000000 | 0x2000000 gives 0x3000000.
        /// </summary>
        public static UInt32 OPEN_RAW_MIME = (OPEN_RAW_RFC822_TEXT | OPEN_RAW_MIME_PART);
        public static UInt16 NULL = 0;
        public static UInt16 NOERROR = 0;
        public static UInt16 TRUE = 1;
        public static UInt16 FALSE = 0;
        /// <summary>
        /// Flag value for the flags argument of NSFNoteUpdate.
        /// </summary>
        public static UInt16 UPDATE_FORCE = 0x0001;
    }
}
