using System;
using System.Threading;

namespace RingBuffers
{
	/// <summary>
	/// Fixed-size ring buffer that overwrites its oldest items. readIndex is the oldest item and
	/// writeIndex the newest, both inclusive. isEmpty tells an empty buffer from one holding a
	/// single item, since both can have equal indices. Changes are made under a spin lock on
	/// lockFlag.
	/// </summary>
	internal class RingBuffer<T> where T: struct
	{
		int lockFlag;
		readonly uint capacity;
		volatile uint readIndex;
		volatile uint writeIndex;
		readonly T[] items;

		private bool isEmpty;

		private RingBuffer()
		{

		}

		public RingBuffer(uint size) 
		{
			capacity = size;
			items = new T[capacity];

			readIndex = writeIndex = 0;
			lockFlag = 0;
			isEmpty = true;
		}

		public uint GetReadIndex() 
		{
			return readIndex;
		}

		public uint GetWriteIndex()
		{
			return writeIndex;
		}

		public uint GetCapacity()
		{
			return capacity;
		}

		// Calculation of current buffer count
		public uint GetCount()
		{
			// If buffer is empty, return 0
			if (isEmpty == true)
			{
				return 0;
			}

			// Calculate count based on head and tail positions
			if(writeIndex < readIndex)
			{
				// Wrapped case, e.g. capacity 8, read 6, write 1: 8 - 6 + 1 + 1 = 4 items (slots
				// 6, 7, 0, 1).
				return capacity - readIndex + writeIndex + 1;
			}

			return writeIndex - readIndex + 1;
		}

		// Thread-safe write method using compare and swap
		public void Write( T item )
		{
			// Spin-lock to ensure atomic access
			while (Interlocked.CompareExchange(ref lockFlag, 1, 0) != 0)
			{
				// Busy-wait loop - implements simple spin-lock
			}

			// Safely increment head if buffer count is at capacity
			if (GetCount() == capacity)
			{
				// When the buffer is full, the oldest item is dropped so the write always
				// succeeds.
				readIndex++;
				if (readIndex == capacity)
				{
					readIndex = 0;
				}
			}

			// Safely increment tail and handle wraparound
			if ( isEmpty == false )
			{
				// On an empty buffer writeIndex already points at the free slot, so it is not
				// advanced for the first item.
				writeIndex++;
			}

			if (writeIndex == capacity)
			{
				writeIndex = 0;
			}

			// Write value
			items[writeIndex] = item;

			// Mark buffer as not empty
			isEmpty = false;

			// Release the lock 
			if (Interlocked.CompareExchange(ref lockFlag, 0, 1) != 1)
			{
				// The lock must still be held at this point, otherwise this throws.
				throw new InvalidOperationException();
			}
		}

		public void Clear()
		{
			while (Interlocked.CompareExchange(ref lockFlag, 1, 0) != 0)
			{
				// Busy-wait loop - implements simple spin-lock
			}

			writeIndex = readIndex = 0u;
			isEmpty = true;

			// Release the lock 
			if (Interlocked.CompareExchange(ref lockFlag, 0, 1) != 1)
			{
				throw new InvalidOperationException();
			}
		}

		public void WriteRange( T[] values )
		{
			if ( values.Length > capacity )
			{
				// A batch larger than the whole buffer is rejected rather than truncated.
				throw new InvalidOperationException(Resources.ResourceDecoder.ReadResourceString(38));
			}
			if (values.Length == 0)
			{
				return;
			}

			// Spin-lock to ensure atomic write
			while (Interlocked.CompareExchange(ref lockFlag, 1, 0) != 0)
			{
			} 

			int total = values.Length;
			uint freeSpace = capacity - GetCount();

			// Drop the oldest elements that no longer fit
			if ( total - (long)freeSpace > 0L )
			{
				// Oldest items the batch would overwrite are dropped first. For example, capacity
				// 8 holding 6 items and writing 4 advances readIndex by 2.
				readIndex += (uint)(total - (long)freeSpace);
				readIndex %= capacity;
			}

			if ( isEmpty == false )
			{
				writeIndex++;
			}
			isEmpty = false;

			if (writeIndex >= capacity)
			{
				writeIndex = 0u;
			}

			// Copy as much as fits before the end of the array
			int firstPart = total;
			// Example: writeIndex 6, 4 values, capacity 8. Two go to slots 6 and 7, writeIndex
			// wraps to 0, two go to slots 0 and 1, and writeIndex ends at 1.
			if (capacity - writeIndex < total)
			{
				firstPart = (int)(capacity - writeIndex);
			}
			Array.Copy(values, 0L, items, (long)writeIndex, (long)firstPart);
			// writeIndex is left on the last written slot, hence the -1.
			writeIndex += (uint)(firstPart - 1);
			if (writeIndex > capacity)
			{
				throw new ArithmeticException(Resources.ResourceDecoder.ReadResourceString(196));
			}

			if (firstPart < total)
			{
				writeIndex++;
			}
			if (writeIndex == capacity)
			{
				writeIndex = 0u;
			}

			// Copy the remainder to the start of the array
			if (firstPart < total)
			{
				Array.Copy(values, (long)firstPart, items, (long)writeIndex, (long)(total - firstPart));
				writeIndex += (uint)(total - firstPart - 1);
			}

			// Release the lock
			if (Interlocked.CompareExchange(ref lockFlag, 0, 1) != 1)
			{
				throw new InvalidOperationException();
			}
		}

		public void GetSegments( Array destination, out uint readPosition, out uint writePosition)
		{
			// The destination must hold the whole backing array. Otherwise nothing is copied and
			// both positions are 0.
			if ((long)capacity > destination.Length)
			{
				readPosition = 0u;
				writePosition = 0u;
				return;
			}

			while (Interlocked.CompareExchange(ref lockFlag, 1, 0) != 0)
			{
			}  

			// This copies every slot, stale ones included, so callers use the returned indices to
			// find the live range.
			Array.Copy(items, destination, (long)capacity);
			readPosition = readIndex;
			writePosition = writeIndex;

			if (Interlocked.CompareExchange(ref lockFlag, 0, 1) != 1)
			{
				throw new InvalidOperationException();
			}
		}

		public uint Advance( int count )
		{
			// If buffer is empty, return 0
			if ( isEmpty == true )
			{
				return 0;
			}

			while (Interlocked.CompareExchange(ref lockFlag, 1, 0) != 0)
			{
			}

			uint available = GetCount();
			uint skipped;

			// Skipping as many items as are stored, or more, empties the buffer.
			if ((long)count >= (long)((ulong)available))
			{
				skipped = available;
				isEmpty = true;
			}
			else
			{
				skipped = (uint)count;
			}

			if ( writeIndex < readIndex)
			{
				uint firstPart = (capacity - readIndex > skipped) ? skipped : (capacity - readIndex);
				readIndex += firstPart;
				if (readIndex > capacity)
				{
					throw new ArithmeticException(Resources.ResourceDecoder.ReadResourceString(196));
				}
				if (readIndex == capacity)
				{
					readIndex = 0u;
				}
				if (skipped > firstPart)
				{
					readIndex += skipped - firstPart;
				}
			}
			else
			{
				if (writeIndex - readIndex + 1u < skipped)
				{
					throw new ArithmeticException(Resources.ResourceDecoder.ReadResourceString(196));
				}
				readIndex += skipped;
			}
			// An emptied buffer resets both indices to 0 so the next write starts at slot 0.
			if(isEmpty)
			{
				writeIndex = 0u;
				readIndex = 0u;
			}

			if (Interlocked.CompareExchange(ref lockFlag, 0, 1) != 1)
			{
				throw new InvalidOperationException();
			}

			return skipped;
		}

		// Thread-safe data retrieval with atomic access
		// <param name="destination">Destination array</param>
		// <returns>Number of elements written</returns>
		public uint Read( Array destination )
		{
			// If buffer is empty, return 0
			if ( isEmpty == true )
			{
				return 0;
			}

			// Spin-lock to ensure atomic retrieve
			while ( Interlocked.CompareExchange( ref lockFlag, 1, 0 ) != 0 )
			{
			}

			uint available = GetCount();
			uint toRead;

			// At most destination.Length items are read. Only reading everything marks the buffer
			// empty.
			if ( destination.Length < (long)((ulong)available) )
			{
				toRead = (uint)destination.Length;
			}
			else
			{
				toRead = available;
				isEmpty = true;
			}

			if ( writeIndex >= readIndex )
			{
				// Non-warped retrieve
				if ( writeIndex - readIndex + 1u < toRead )
				{
					throw new ArithmeticException(Resources.ResourceDecoder.ReadResourceString(196));
				}
				Array.Copy( items, (long)((ulong)readIndex), destination, 0L, (long)((ulong)toRead) );
				readIndex += toRead;
			}
			else
			{
				// A wrapped read copies from readIndex to the end of the array, then continues
				// from slot 0.
				uint firstPart = ( capacity - readIndex > toRead ) ? toRead : ( capacity - readIndex );
				Array.Copy( items, (long)((ulong)readIndex), destination, 0L, (long)((ulong)firstPart) );
				readIndex += firstPart;
				if ( readIndex > capacity )
				{
					throw new ArithmeticException(Resources.ResourceDecoder.ReadResourceString(196));
				}
				if ( readIndex == capacity )
				{
					// Reset head to 0 when the end of the array is reached
					readIndex = 0u;
				}
				if ( toRead > firstPart )
				{
					Array.Copy( items, (long)((ulong)readIndex), destination, (long)((ulong)firstPart), (long)((ulong)(toRead - firstPart)) );
					readIndex += toRead - firstPart;
				}
			}

			if ( isEmpty )
			{
				writeIndex = 0u;
				readIndex = 0u;
			}

			// Release the lock 
			if ( Interlocked.CompareExchange( ref lockFlag, 0, 1 ) != 1 )
			{
				throw new InvalidOperationException();
			}

			return toRead;
		}
	}
}
