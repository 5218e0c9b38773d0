/*
 * A growable array of float pairs with vector-style insert and erase: _Myarray is the backing
 * store, whose length may exceed _Mysize, the count of live elements. Indexing, at, insert_n,
 * erase_n and enumeration all check or stop at _Mysize, not at capacity. VectorEnumerator walks
 * any IList from a given start index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace cliext
{
	/// <summary>
	/// STL/CLR vector base of PointVector: a growable array of point pairs.
	/// </summary>
	internal class m : ICloneable, IEnumerable
	{
		protected Tuple<float, float>[] _Myarray = new Tuple<float, float>[0];
		protected int _Mysize;

		public m()
		{
		}

		/// <summary>
		/// The copy duplicates the array, not the tuples, which the two vectors then share.
		/// </summary>
		public m(m _Right)
		{
			_Myarray = (Tuple<float, float>[])_Right._Myarray.Clone();
			_Mysize = _Right._Mysize;
		}

		public Tuple<float, float> this[int _Pos]
		{
			get { return at(_Pos); }
			set { at(_Pos) = value; }
		}

		public ref Tuple<float, float> at(int _Pos)
		{
			if (_Pos < 0 || _Pos >= _Mysize)
				throw new ArgumentOutOfRangeException("_Pos");
			return ref _Myarray[_Pos];
		}

		/// <summary>
		/// Inserts _Count copies of _Val before _Where.
		/// </summary>
		public void insert_n(int _Where, int _Count, Tuple<float, float> _Val)
		{
			if (_Where < 0 || _Where > _Mysize)
				throw new ArgumentOutOfRangeException("_Where");
			// Capacity grows to the larger of the needed size and double the length: length 4,
			// size 4, insert 1 gives 8; an empty array with 3 inserted gives 3.
			if (_Mysize + _Count > _Myarray.Length)
				Array.Resize(ref _Myarray, Math.Max(_Mysize + _Count, 2 * _Myarray.Length));
			Array.Copy(_Myarray, _Where, _Myarray, _Where + _Count, _Mysize - _Where);
			for (int _Idx = 0; _Idx < _Count; ++_Idx)
				_Myarray[_Where + _Idx] = _Val;
			_Mysize += _Count;
		}

		/// <summary>
		/// Erases the half-open range [_First, _Last).
		/// </summary>
		public void erase_n(int _First, int _Last)
		{
			if (_First < 0 || _Last < _First || _Last > _Mysize)
				throw new ArgumentOutOfRangeException("_First");
			// Moves the tail left, then clears the vacated slots: size 5, erase [1,3) moves items
			// 3 and 4 to 1 and 2, leaves size 3 and clears slots 3 and 4.
			Array.Copy(_Myarray, _Last, _Myarray, _First, _Mysize - _Last);
			_Mysize -= _Last - _First;
			Array.Clear(_Myarray, _Mysize, _Last - _First);
		}

		public virtual object Clone()
		{
			return new m(this);
		}

		public IEnumerator GetEnumerator()
		{
			for (int _Idx = 0; _Idx < _Mysize; ++_Idx)
				yield return _Myarray[_Idx];
		}
	}

	/// <summary>
	/// Enumerator over a list from index _First.
	/// </summary>
	internal class VectorEnumerator<TValue> : IEnumerator<TValue>
	{
		private readonly IList<TValue> _Cont;
		private readonly int _First;
		private int _Next;

		public VectorEnumerator(IList<TValue> _Cont, int _First)
		{
			this._Cont = _Cont;
			this._First = _First;
			// Starting one before _First makes the first MoveNext land on _First.
			_Next = _First - 1;
		}

		public TValue Current { get { return _Cont[_Next]; } }
		object IEnumerator.Current { get { return Current; } }
		public bool MoveNext() { return ++_Next < _Cont.Count; }
		public void Reset() { _Next = _First - 1; }
		public void Dispose() { }
	}
}
