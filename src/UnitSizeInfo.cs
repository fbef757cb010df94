/*
 * Models a unit's vertical outline as one top and one bottom value per unit-wide column, with X
 * placing column zero. Outlines are merged with Add, padded or widened in place, and compared by
 * CalculatePositionBelow to find the Y at which another outline clears this one.
 */
using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream
{
    public class UnitSizeInfo
    {
        private float _x;
        private float _y;
        private float _internal;

        /// <summary>
        /// _up holds each column's top and _down its bottom. Every change adds to or inserts into
        /// both lists, so their counts stay equal to Width.
        /// </summary>
        private List<float> _up = new List<float>();
        private List<float> _down = new List<float>();

        /// <summary>
        /// Builds width columns that each span y1 to y1 + height, with X and Y left at zero.
        /// </summary>
        public UnitSizeInfo(float y1, int width, int height)
        {
            for (int i = 0; i < width; i++)
            {
                _up.Add(y1);
                _down.Add(y1 + height);
            }
        }

        public UnitSizeInfo(UnitSizeInfo copy)
        {
            _x = copy.X;
            _y = copy.Y;

            _up.AddRange(copy._up);
            _down.AddRange(copy._down);
        }

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public int Width
        {
            get { return _up.Count; }
        }

        public float Internal
        {
            get { return _internal; }
            set { _internal = value; }
        }

        public float Height
        {
            // Runs from the highest top to the lowest bottom over all columns. For example, tops 2
            // and 0 with bottoms 5 and 7 give 7 - 0 = 7.
            get
            {
                if (_up.Count == 0) return 0;
                float u = _up[0];
                float d = _down[0];

                for (int i = 1; i < _up.Count; i++)
                {
                    u = Min(u, _up[i]);
                    d = Max(d, _down[i]);
                }

                return d - u;
            }
        }

        private float Min(float x, float y)
        {
            if (x < y)
                return x;
            else
                return y;
        }

        private float Max(float x, float y)
        {
            if (x > y)
                return x;
            else
                return y;
        }

        public void Add(UnitSizeInfo add)
        {
            // The added outline's first column is its X distance from this one, rounded to whole
            // columns.
            int startIndex = (int)System.Math.Round(add.X - X);

            // Prepends empty columns so the added outline starts at column zero; X moves left with
            // each one so existing columns keep their position.
            while (startIndex < 0)
            {
                _up.Insert(0, 0);
                _down.Insert(0, 0);

                _x--;
                startIndex++;
            }

            // Appends zero-valued columns until the start column exists; Width grows each pass, so
            // the loop ends.
            while (startIndex > Width)
            {
                _up.Add(0);
                _down.Add(0);
            }

            // Added values are shifted by the Y difference. Overlapping columns keep the wider of
            // both spans, and the rest are appended.
            float diffY = add.Y - Y;
            for (int i = 0; i < add.Width; i++)
            {
                int index = startIndex + i;
                if (index < _up.Count)
                {
                    _up[index] = Min(_up[index], diffY + add._up[i]);
                    _down[index] = Max(_down[index], diffY + add._down[i]);
                }
                else
                {
                    _up.Add(diffY + add._up[i]);
                    _down.Add(diffY + add._down[i]);
                }
            }
        }

        public float Up
        {
            get
            {
                if (_up.Count == 0) return 0;
                float min = _up[0];
                for (int i = 1; i < _up.Count; i++)
                {
                    min = Min(min, _up[i]);
                }
                return min;
            }
        }

        public float Down
        {
            get
            {
                if (_down.Count == 0) return 0;
                float max = _down[0];
                for (int i = 1; i < _down.Count; i++)
                {
                    max = Max(max, _down[i]);
                }
                return max;
            }
        }

        /// <summary>
        /// For each column of second, it checks this outline's columns within horizontalPadding of
        /// the same index and keeps the largest of this bottom minus second's top, never below
        /// zero. It then adds verticalPadding and Y. For example, bottom 10, top 2, padding 5 and Y
        /// 100 give 113.
        /// </summary>
        public float CalculatePositionBelow(UnitSizeInfo second, int verticalPadding, int horizontalPadding)
        {
            if (second.Width == 0 || Width == 0) return _y;

            float diff = 0;
            for (int i = 0; i < second.Width; i++)
            {
                for (int j = i - horizontalPadding; j <= i + horizontalPadding; j++)
                {
                    if (j >= 0 && j < _up.Count)
                    {
                        diff = Max(diff, _down[j] - second._up[i]);
                    }
                }
            }
            diff += verticalPadding;
            diff += _y;

            return diff;
        }

        public void PadUp(float padding)
        {
            for (int i = 0; i < _up.Count; i++)
            {
                _up[i] -= padding;
            }
        }

        public void PadDown(float padding)
        {
            for (int i = 0; i < _down.Count; i++)
            {
                _down[i] += padding;
            }
        }

        /// <summary>
        /// Inserts zero-valued columns at the start without changing X, so every existing column
        /// moves right.
        /// </summary>
        public void ShiftRight(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                _up.Insert(0, 0);
                _down.Insert(0, 0);
            }
        }

        /// <summary>
        /// Grows by appending on the right, then prepending on the left with X moved left, so
        /// growth stays centred. Each column is then stretched to at least height around the mean
        /// of all tops and bottoms; for example, a single column from 2 to 4 with height 6 becomes
        /// 0 to 6.
        /// </summary>
        public void EnsureMinimumSize(int width, float height)
        {
            while (width > _up.Count)
            {
                _up.Add(0);
                _down.Add(0);

                if (width > _up.Count)
                {
                    _up.Insert(0, 0);
                    _down.Insert(0, 0);

                    _x--;
                }
            }

            float equator = 0;
            for (int i = 0; i < _up.Count; i++)
            {
                equator += _up[i] + _down[i];
            }
            equator /= (_up.Count * 2);

            for (int i = 0; i < _up.Count; i++)
            {
                _up[i] = Min(_up[i], equator - height / 2);
                _down[i] = Max(_down[i], equator + height / 2);
            }
        }
    }
}
