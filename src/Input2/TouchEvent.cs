using BoxingTypes;
using Collections2;

namespace Input2
{
	// The touches of one event (a set, as NSSet): the touch handlers take the tracker out of it; the room layer also uses it as a set of rooms.
	public class TouchEvent
	{
		private readonly ObjectList items = new ObjectList();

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
			return this.items.Contains(item);
		}

		// Any one of the touches (the only one, for the events the game makes).
		public ValueBoxer AnyObject()
		{
			return this.items.FirstItem();
		}

		public ValueBoxer GetTracker()
		{
			return this.AnyObject();
		}

		public ValueBoxer GetSource()
		{
			return this.AnyObject();
		}

		public ValueBoxer GetTouch()
		{
			return this.AnyObject();
		}
	}
}
