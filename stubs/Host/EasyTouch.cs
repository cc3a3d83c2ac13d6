// Stand-in for EasyTouch's gesture, the touch input the game reads. Not EasyTouch's code.
namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public UnityEngine.Vector2 startPosition;
    }
}
