// The framework's bridges to outside plugins; the game imports the namespace (LevelChunksManager) but uses none of them.
namespace TelneRen.Bridges
{
}
