// The framework's simple UI widgets; the game imports the namespace (LevelChunksManager) but uses none of them.
namespace TelneRen.SimpleUI
{
}
