/*
 * A fixed-size ring buffer: Add writes after the latest slot and wraps to slot 0 at MaxSize,
 * overwriting the oldest item once the list has cycled. Count grows to MaxSize and then stays
 * there, and Latest and Previous read the newest two items. Enumeration yields the stored items
 * from oldest to newest. Size must be at least 1, because with 0 the first Add indexes an empty
 * backing list and throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationControl.Core.Recording {
    public class RollingList<T> : IEnumerable<T> {
        private readonly List<T> _list;
        /// <summary>
        /// -1 means nothing has been added yet; otherwise it is the slot holding the newest item.
        /// </summary>
        private int _latestIndex = -1;
        private bool _listHasCycled;

        public int MaxSize { get; }

        public int Count {
            get {
                if (_listHasCycled) {
                    return MaxSize;
                }

                return _latestIndex + 1;
            }
        }

        public T Latest {
            get {
                if (_latestIndex == -1) {
                    throw new IndexOutOfRangeException("Nothing has been added yet.");
                }

                return _list[_latestIndex];
            }
        }

        public T Previous {
            get {
                if (_latestIndex == -1) {
                    throw new IndexOutOfRangeException("Nothing has been added yet.");
                }

                if (Count == 1) {
                    throw new IndexOutOfRangeException("Only one item has been added.");
                }

                int index = _latestIndex - 1;

                // Wraps backwards: with the newest item in slot 0, the previous one sits in slot
                // MaxSize - 1.
                return _list[index < 0 ? MaxSize - 1 : index];
            }
        }

        public RollingList(int size) {
            // Pre-filled with default values so Add can assign by index.
            _list = Enumerable.Repeat(default(T), size).ToList();
            MaxSize = size;
        }

        public void Add(T item) {
            int nextIndex = _latestIndex + 1;

            if (nextIndex == MaxSize) {
                nextIndex = 0;
                _listHasCycled = true;
            }

            _list[nextIndex] = item;
            _latestIndex = nextIndex;
        }

        public IEnumerator<T> GetEnumerator() {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// A struct, but GetEnumerator returns it as IEnumerator&lt;T&gt;, so callers work on one
        /// boxed copy whose position persists across MoveNext calls.
        /// </summary>
        private struct Enumerator : IEnumerator<T> {
            private const int UnInitializedIndex = -2;
            private const int EndOfListIndex = -1;

            private readonly RollingList<T> _list;

            private int _index;
            private int _enumerationCount;
            private T _currentElement;

            internal Enumerator(RollingList<T> list) {
                _list = list;

                _index = UnInitializedIndex;
                _enumerationCount = 0;
                _currentElement = default(T);
            }

            #region IEnumerator<T> Members

            /// <summary>
            /// Marks the enumeration as ended, so Current throws afterwards.
            /// </summary>
            public void Dispose() {
                _index = EndOfListIndex;
            }

            public bool MoveNext() {
                // Stops after Count items, so an empty list ends at once and unfilled slots are
                // never returned.
                if (_enumerationCount == _list.Count) {
                    _index = EndOfListIndex;

                    return false;
                }

                if (_index == UnInitializedIndex) {
                    // A full list starts just after the newest slot, which holds the oldest item.
                    // Example: size 3 after adding A, B, C, D leaves D in slot 0, so enumeration
                    // starts at slot 1 and yields B, C, D.
                    if (_list.Count == _list.MaxSize) {
                        _index = (_list._latestIndex == (_list.MaxSize - 1)) ? 0 : _list._latestIndex + 1;
                    } else {
                        _index = 0;
                    }
                } else {
                    _index++;

                    if (_index == _list.MaxSize) {
                        _index = 0;
                    }
                }

                _currentElement = _list._list[_index];
                _enumerationCount++;

                return true;
            }

            public T Current {
                get {
                    if (_index == UnInitializedIndex) {
                        throw new InvalidOperationException("Enumeration Not Started");
                    }

                    if (_index == EndOfListIndex) {
                        throw new InvalidOperationException("Enumeration Ended");
                    }

                    return _currentElement;
                }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current => Current;

            void IEnumerator.Reset() {
                _index = UnInitializedIndex;
                _enumerationCount = 0;
                _currentElement = default(T);
            }

            #endregion
        }
    }
}
