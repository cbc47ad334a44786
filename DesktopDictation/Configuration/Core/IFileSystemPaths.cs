/*
 * Declares read-only directory path properties: assembly, executable and localization folders,
 * plus user and program data folders, each also offered in a portable form.
 */
namespace Configuration.Core
{
    public interface IFileSystemPaths
    {
        string AssemblyDirectory { get; }
        string ExecutableDirectory { get; }
        string LocalizationDirectory { get; }
        string UserDataDirectory { get; }
        string ProgramDataDirectory { get; }
        string PortableUserDataDirectory { get; }
        string PortableProgramDataDirectory { get; }
    }
}
