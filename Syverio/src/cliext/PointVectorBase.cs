using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.VisualC.StlClr;

namespace cliext
{
	namespace impl
	{   // ref class wrapper for STL/CLR vector of point pairs
	[DefaultMember("Item")]
	internal class PointVectorBase : m, ICollection<Tuple<float, float>>, IEnumerable<Tuple<float, float>>, System.Collections.Generic.IList<Tuple<float, float>>
	{	// template list wrapper
		/// <summary>
		/// The copy is delegated to the base class; the new container does not alias the source's
		/// elements array.
		/// </summary>
		public PointVectorBase(PointVectorBase _Right)
			: base(_Right)
			{	// construct by copying
			}

		public PointVectorBase()
			{	// construct with no elements
			}

		/// <summary>
		/// The element count comes straight from _Mysize, so it follows every insert and erase.
		/// </summary>
		int ICollection<Tuple<float, float>>.Count
			{	// return length of sequence
			get
				{	// return length of sequence
				return (_Mysize);
				}
			}

		bool ICollection<Tuple<float, float>>.IsReadOnly
			{	// return write protect flag
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
				{	// return write protect flag
				return (false);
				}
			}

		/// <summary>
		/// The copy runs from the last index down, so the highest destination slot is written
		/// first. With 3 elements and _First 2, slots 4, 3 and 2 are filled. A destination too
		/// short to hold them fails before any slot changes.
		/// </summary>
		void ICollection<Tuple<float, float>>.CopyTo(Tuple<float, float>[] _Dest, int _First)
			{	// copy to array from _First
			for (int _Idx = _Mysize - 1; _Idx >= 0; --_Idx)
				{	// copy an element
				_Dest[_Idx + _First] = at(_Idx);
				}
			}

		IEnumerator<Tuple<float, float>> IEnumerable<Tuple<float, float>>.GetEnumerator()
			{	// return enumerator for container
			return (new VectorEnumerator<Tuple<float, float>>(this, 0));
			}

		/// <summary>
		/// Inserting one copy at index _Mysize appends to the end.
		/// </summary>
		void ICollection<Tuple<float, float>>.Add(Tuple<float, float> _Val)
			{	// add an element at end
			insert_n(_Mysize, 1, _Val);
			}

		/// <summary>
		/// The range 0.._Mysize covers everything; on an empty vector it erases nothing.
		/// </summary>
		void ICollection<Tuple<float, float>>.Clear()
			{	// erase all elements
			erase_n(0, _Mysize);
			}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool ICollection<Tuple<float, float>>.Contains(Tuple<float, float> _Val)
			{	// test if value stored in container
			for (int _Idx = 0; _Idx < _Mysize; ++_Idx)
				if (_Val.Equals(at(_Idx)))
					return (true);
			return (false);
			}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool ICollection<Tuple<float, float>>.Remove(Tuple<float, float> _Val)
			{	// remove first matching element
			for (int _Idx = 0; _Idx < _Mysize; ++_Idx)
				if (_Val.Equals(at(_Idx)))
					{	// found, erase and return true
					// erase_n takes a half-open range, so (_Idx, _Idx + 1) removes exactly one
					// element. Returning at once removes only the first match.
					erase_n(_Idx, _Idx + 1);
					return (true);
					}
			return (false);
			}

		int System.Collections.Generic.IList<Tuple<float, float>>.IndexOf(Tuple<float, float> _Val)
			{	// return index of first matching element
			for (int _Idx = 0; _Idx < _Mysize; ++_Idx)
				if (_Val.Equals(at(_Idx)))
					return(_Idx);
			return (-1);
			}

		void System.Collections.Generic.IList<Tuple<float, float>>.Insert(int _Idx, Tuple<float, float> _Val)
			{	// insert _Val at _Idx
			insert_n(_Idx, 1, _Val);
			}

		void System.Collections.Generic.IList<Tuple<float, float>>.RemoveAt(int _Idx)
			{	// erase element at _Idx
			// The half-open range (_Idx, _Idx + 1) removes just the element at _Idx.
			erase_n(_Idx, _Idx + 1);
			}
		}
	}

	namespace impl
	{   // ref class wrapper for STL/CLR vector of point pairs
	[DefaultMember("Item")]
	internal class PointVectorImpl : PointVectorBase
	{	// template list wrapper
		public PointVectorImpl(PointVectorImpl _Right) : base(_Right)
			{	// construct by copying
			}

		public PointVectorImpl()
			{	// construct with no elements
			}
	}
	}
}
