/*
 * Fixed repository root that FileSystem uses for localization files under test hosts.
 */
namespace DesktopDictation {
    class RepositoryPath {
        public const string RepoPath = @"/Users/builder/actions-runner-fd/_work/SelsaLia/SelsaLia/SelsaLia";
    }
}
