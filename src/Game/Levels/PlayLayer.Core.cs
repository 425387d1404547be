using BriroVia;

namespace Game.Levels
{
	internal partial class PlayLayer
	{
		/// <summary>
		/// Shows an object in this room: a new view for it, at its centre, added to the room's views; returns the view.
		/// </summary>
		public ObjectView AddObject(DHObject obj)
		{
			ObjectView view = new ObjectView(obj);
			view.SetLogicalPosition(obj.Center);
			AddView(view);
			return view;
		}

		/// <summary>
		/// Shows or hides the view of the named object of this room (the steam cloud, the room's darkness, a stack's room view).
		/// </summary>
		public void SetViewVisible(string name, bool visible)
		{
			ObjectView view = FindViewByName(name);
			if (view != null)
			{
				view.SetHidden(!visible);
			}
		}
	}
}
