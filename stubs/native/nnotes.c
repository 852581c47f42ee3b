/* Stand-in for nnotes.dll, the Notes C API, with the entry points of src/NotesEntries.cs that
   LotusLayer calls. The notes of the Domino stand-in are MIME already, so the open, conversion
   and update calls succeed (0 is NOERROR) and change nothing; opens hand out non-zero handles and
   no note is signed or sealed. Built into libnnotes.so, where Mono finds [DllImport("nnotes.dll")]. */

typedef unsigned short WORD;
typedef unsigned int DWORD;

static DWORD last_handle;

static DWORD new_handle(void)
{
    return __atomic_add_fetch(&last_handle, 1, __ATOMIC_SEQ_CST);
}

WORD NotesInitExtended(int argc, char **argv) { return 0; }

WORD NSFDbOpen(const char *path, DWORD *hDb)
{
    *hDb = new_handle();
    return 0;
}

WORD NSFDbClose(DWORD hDb) { return 0; }

WORD NSFNoteOpenExt(DWORD hDb, DWORD nid, DWORD flags, DWORD *hNote)
{
    *hNote = new_handle();
    return 0;
}

WORD NSFNoteClose(DWORD hNote) { return 0; }

WORD NSFNoteIsSignedOrSealed(DWORD hNote, WORD *isSigned, WORD *isSealed)
{
    *isSigned = 0;
    *isSealed = 0;
    return 0;
}

WORD NSFNoteDecrypt(DWORD hNote, WORD flags, void *key) { return 0; }

WORD NSFItemDelete(DWORD hNote, const char *name, WORD nameLength) { return 0; }

WORD NSFNoteHasMIMEPart(DWORD hNote) { return 1; }

WORD NSFNoteHasMIME(DWORD hNote) { return 1; }

WORD MMCreateConvControls(DWORD *phCC)
{
    *phCC = new_handle();
    return 0;
}

void MMSetMessageContentEncoding(DWORD hCC, WORD flag) { }

WORD MIMEConvertCDParts(DWORD hNote, WORD bCanonical, WORD bIsMime, DWORD hCC) { return 0; }

WORD NSFNoteUpdate(DWORD hNote, WORD flags) { return 0; }

WORD MMDestroyConvControls(DWORD hCC) { return 0; }
