namespace SelsaLia.Core.FileImportExport
{
    /// <summary>
    /// The contents of a file chosen for import.
    /// </summary>
    public class ImportFileContents
    {
    }
}
