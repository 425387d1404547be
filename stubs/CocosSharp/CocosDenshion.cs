// Stand-in for CocosSharp's CocosDenshion namespace: one type, only so that `using CocosDenshion;` compiles (the game takes nothing from it).
namespace CocosDenshion
{
    public sealed class CCSimpleAudioEngine
    {
    }
}
