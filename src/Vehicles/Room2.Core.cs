using BriroVia;

namespace Vehicles
{
	internal partial class Room2
	{
		/// <summary>
		/// The deepest point of the room: its floor line, where FindSurfaceBelow lands what has nothing under it.
		/// </summary>
		public float MaxZ()
		{
			return GetViewHeight() - 18f;
		}

		/// <summary>
		/// Extra depth below the floor line; a room of this game has none: its floor is MaxZ().
		/// </summary>
		public float AdditionalZ()
		{
			return 0f;
		}

		/// <summary>
		/// An object was dragged into this room from elsewhere (the fetcher): it and what it holds now belong here.
		/// </summary>
		public void NotifyObjectMoved(DHObject obj)
		{
			if (obj.Room == this)
			{
				ClearCaches();
			}
			else if (obj.Room == null)
			{
				AddObject(obj);
			}
			else
			{
				obj.Room.RestoreHeldObjects(obj, this);
			}
		}
	}
}
