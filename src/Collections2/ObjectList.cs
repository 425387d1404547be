using System.Collections;
using System.Collections.Generic;
using System.Text;
using BoxingTypes;

namespace Collections2
{
	// An array of a property list (plist-cil's NSArray): <array>. Plain values given to Add/Insert are wrapped as ValueBoxer.Wrap does.
	public class ObjectList : ValueBoxer, IEnumerable<ValueBoxer>
	{
		private readonly List<ValueBoxer> array;

		public ObjectList()
		{
			this.array = new List<ValueBoxer>();
		}

		public ObjectList(int capacity)
		{
			this.array = new List<ValueBoxer>(capacity);
		}

		public ObjectList(params ValueBoxer[] items)
		{
			this.array = new List<ValueBoxer>(items);
		}

		public int Count
		{
			get
			{
				return this.array.Count;
			}
		}

		public ValueBoxer this[int index]
		{
			get
			{
				return this.array[index];
			}
			set
			{
				this.array[index] = value;
			}
		}

		public void Add(object value)
		{
			this.array.Add(Wrap(value));
		}

		public void AddObject(object value)
		{
			this.Add(value);
		}

		public void Insert(int index, object value)
		{
			this.array.Insert(index, Wrap(value));
		}

		public int IndexOf(object value)
		{
			ValueBoxer boxed = Wrap(value);
			for (int i = 0; i < this.array.Count; i++)
			{
				if (object.ReferenceEquals(this.array[i], boxed) || (!(boxed is null) && boxed.Equals(this.array[i])))
				{
					return i;
				}
			}
			return -1;
		}

		public bool Contains(object value)
		{
			return this.IndexOf(value) >= 0;
		}

		public bool Remove(object value)
		{
			int index = this.IndexOf(value);
			if (index < 0)
			{
				return false;
			}
			this.array.RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			this.array.RemoveAt(index);
		}

		public void Clear()
		{
			this.array.Clear();
		}

		public ValueBoxer FirstItem()
		{
			return this.array.Count > 0 ? this.array[0] : null;
		}

		// The items as they are now: a caller may destroy them (and so remove them from this list) while it walks them.
		public IEnumerable<ValueBoxer> GetItems()
		{
			return this.array.ToArray();
		}

		public ValueBoxer[] ToArray()
		{
			return this.array.ToArray();
		}

		#region Copying
		// A new list holding the same items.
		public ObjectList Copy()
		{
			return new ObjectList(this.array.ToArray());
		}

		public ObjectList Clone()
		{
			return this.Copy();
		}

		public ObjectList MutableCopy()
		{
			return this.Copy();
		}

		public override ValueBoxer DeepCopy()
		{
			ObjectList copy = new ObjectList(this.array.Count);
			foreach (ValueBoxer item in this.array)
			{
				copy.array.Add(item.DeepCopy());
			}
			return copy;
		}
		#endregion

		public IEnumerator<ValueBoxer> GetEnumerator()
		{
			return this.array.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			xml.Append("<array>");
			xml.Append(NEWLINE);
			foreach (ValueBoxer item in this.array)
			{
				item.ToXml(xml, level + 1);
				xml.Append(NEWLINE);
			}
			Indent(xml, level);
			xml.Append("</array>");
		}

		public override bool Equals(ValueBoxer obj)
		{
			ObjectList other = obj as ObjectList;
			if (other is null || other.array.Count != this.array.Count)
			{
				return false;
			}
			for (int i = 0; i < this.array.Count; i++)
			{
				if (!this.array[i].Equals(other.array[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
