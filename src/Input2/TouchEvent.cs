using System.Collections.Generic;
using BoxingTypes;

namespace Input2
{
	// The touches of one event (a set, as NSSet): the touch handlers take the tracker out of it; the room layer also uses it as a set of rooms.
	public class TouchEvent
	{
		private readonly List<ValueBoxer> items = new List<ValueBoxer>();

		public TouchEvent()
		{
		}

		public TouchEvent(ValueBoxer item)
		{
			this.Add(item);
		}

		public TouchEvent(ValueBoxer[] items)
		{
			foreach (ValueBoxer item in items)
			{
				this.Add(item);
			}
		}

		public void Add(ValueBoxer item)
		{
			if (!this.Contains(item))
			{
				this.items.Add(item);
			}
		}

		public bool Contains(ValueBoxer item)
		{
			foreach (ValueBoxer existing in this.items)
			{
				if (object.ReferenceEquals(existing, item) || (!(item is null) && item.Equals(existing)))
				{
					return true;
				}
			}
			return false;
		}

		// Any one of the touches (the only one, for the events the game makes).
		public ValueBoxer AnyObject()
		{
			return this.items.Count > 0 ? this.items[0] : null;
		}

		public ValueBoxer GetTracker()
		{
			return this.AnyObject();
		}

		public ValueBoxer GetSource()
		{
			return this.AnyObject();
		}

		public ValueBoxer Se2ql2f0Oy()
		{
			return this.AnyObject();
		}
	}
}
