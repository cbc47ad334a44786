// Namespaces of ResourceManagement that callers import (009 UserSettingsFromServerOnlyIfNotCached,
// 017 AppSetup and WindowsDictationControl) and that hold nothing they use yet.
namespace ResourceManagement.JSON
{
}

namespace ResourceManagement.Core
{
}

namespace ResourceManagement.UI
{
}
