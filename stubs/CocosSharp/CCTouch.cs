// Stand-in for CocosSharp 1.6's touch input: CCTouch (one finger from Began to Ended), CCEvent, CCEventListenerTouchAllAtOnce.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    /// <summary>One finger; the same object from Began to Ended. Locations are world space, *OnScreen are screen pixels (y down).</summary>
    public class CCTouch
    {
        internal CCTouch(CCPoint screen, CCPoint world)
        {
            LocationOnScreen = PreviousLocationOnScreen = screen;
            Location = PreviousLocation = world;
        }

        public CCPoint Location { get; private set; }

        public CCPoint PreviousLocation { get; private set; }

        public CCPoint LocationOnScreen { get; private set; }

        public CCPoint PreviousLocationOnScreen { get; private set; }

        internal void MoveTo(CCPoint screen, CCPoint world)
        {
            PreviousLocationOnScreen = LocationOnScreen;
            PreviousLocation = Location;
            LocationOnScreen = screen;
            Location = world;
        }
    }

    public class CCEvent
    {
        internal CCEvent()
        {
        }
    }

    public abstract class CCEventListener
    {
    }

    public class CCEventListenerTouchAllAtOnce : CCEventListener
    {
        public CCEventListenerTouchAllAtOnce()
        {
        }

        public Action<List<CCTouch>, CCEvent> OnTouchesBegan { get; set; }

        public Action<List<CCTouch>, CCEvent> OnTouchesMoved { get; set; }

        public Action<List<CCTouch>, CCEvent> OnTouchesEnded { get; set; }

        public Action<List<CCTouch>, CCEvent> OnTouchesCancelled { get; set; }
    }
}
