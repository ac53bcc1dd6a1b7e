using System;

namespace ZenraTra.General
{
    /// <summary>
    /// Access simulated nested iterators for simulated multi-dimensional iteration.
    /// </summary>
    public class IterSet
    {
        /// <summary>
        /// Simulated nested iterator
        /// </summary>
        protected class IterDim
        {
            /// <summary>
            /// One dimension that counts from iMin in steps of iStep, stopping before iMax
            /// (exclusive). iStride is its weight in Linear().
            /// </summary>
            protected int iMin = 0;
            protected int iMax = 0;
            protected int iNext = 0;
            protected int iStep = 1;
            protected int iStride = 1;

            public IterDim(int iMin, int iMax, int iStep, int iStride)
            {
                Init(iMin, iMax, iStep, iStride);
            }
            public IterDim(int iMin, int iMax, int iStep)
            {
                Init(iMin, iMax, iStep, 1);
            }
            public IterDim(int iMin, int iMax)
            {
                // iStep is still its field default of 1 here, which is how the shorter overloads
                // get step 1.
                Init(iMin, iMax, iStep, 1);
            }
            public IterDim(int iMax)
            {
                Init(0, iMax, iStep, 1);
            }
            protected void Init(int iMin, int iMax, int iStep, int iStride)
            {
                this.iMax = iMax;
                this.iMin = iMin;
                this.iStep = iStep;
                this.iStride = iStride;
            }
            public int Current { get { return iNext; } }
            public int Stride { get { return iStride; } }
            public int Step { get { return iStep; } }
            public int Min { get { return iMin; } }
            public int Max { get { return iMax; } }
            public bool Next(ref int i)
            {
                // Advances first and then tests, so iMax itself is never produced. On wrap the
                // dimension returns to iMin and reports false, so the caller carries into the next
                // outer dimension.
                iNext += iStep;
                i = iNext;
                if (iNext < iMax)
                {
                    return true;
                }

                i = iNext = iMin; ;
                return false;
            }
            public void Reset(bool bFinal)
            {
                iNext = iMin;
                if (bFinal)
                {
                    // The last (fastest) dimension starts one step early, so the first Next yields
                    // the minimum for every dimension.
                    iNext -= iStep;
                }
            }
        }

        /// <summary>
        /// The array is grown by one per AddDim, and the returned value is the new dimension's
        /// index.
        /// </summary>
        private IterDim[] aitDims = new IterDim[0];

        /// <summary>
        /// Constructor
        /// </summary>
        public IterSet()
        {
        }


        /// <summary>
        /// Add an iterator dimension to be simulated
        /// </summary>
        public int AddDim(int iMin, int iMax, int iStep, int iStride)
        {
            return AddDim(new IterDim(iMin, iMax, iStep, iStride));
        }

        /// <summary>
        /// Add an iterator dimension with stride 1 to be simulated
        /// </summary>
        public int AddDim(int iMin, int iMax, int iStep)
        {
            return AddDim(new IterDim(iMin, iMax, iStep));
        }

        /// <summary>
        /// Add an iterator dimension with step 1 and stride 1 to be simulated
        /// </summary>
        public int AddDim(int iMin, int iMax)
        {
            return AddDim(new IterDim(iMin, iMax));
        }

        /// <summary>
        /// Add an iterator dimension with min 0, step 1, and stride 1 to be simulated
        /// </summary>
        public int AddDim(int iMax)
        {
            return AddDim(new IterDim(iMax));
        }

        /// <summary>
        /// Base add function
        /// </summary>
        protected int AddDim(IterDim id)
        {
            int cOld = aitDims.Length;
            IterDim[] aitDimNew = new IterDim[cOld + 1];
            Array.Copy(aitDims, aitDimNew, aitDims.Length);
            aitDimNew[cOld] = id;
            aitDims = aitDimNew;
            return cOld;
        }

        /// <summary>
        /// Initialize all iterator values.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < aitDims.Length; i++)
            {
                // Only the innermost dimension is pre-decremented. The others start at their
                // minimum.
                bool bFinal = (i == aitDims.Length - 1);
                aitDims[i].Reset(bFinal);
            }
        }

        /// <summary>
        /// Extract the current iterator index values
        /// </summary>
        public int[] Current()
        {
            int[] aiRes=new int[aitDims.Length];
            for (int i = 0; i < aitDims.Length; i++)
            {
                aiRes[i] = aitDims[i].Current;
            }
            return aiRes;
        }

        /// <summary>
        /// Calculate the linear index for the current iterators.
        /// </summary>
        public int Linear()
        {
            int iSum = 0;
            for (int i = 0; i < aitDims.Length; i++)
            {
                IterDim id = aitDims[i];
                // For example, dims with strides 3 and 1 at (2, 1) give 2*3 + 1*1 = 7.
                iSum += id.Current * id.Stride;
            }
            return iSum;
        }

        /// <summary>
        /// Initialize all iterators.
        /// </summary>
        public int[] Init()
        {
            Reset();
            return Current();
        }

        /// <summary>
        /// Acquire the next iterator values.  On completion of the series,
        /// return false, reset all iterators, and repeat the series.  On
        /// expiration of the series, repeat.
        /// </summary>
        public bool Next(ref int[] aiDimsIn)
        {
            // The caller's array must have one slot per dimension. Next writes the new indices
            // into it in place.
            if (aiDimsIn.Length != aitDims.Length)
            {
                throw new ApplicationException("invalid Next call in IterSet");
            }

            int i = aitDims.Length;
            // Walks from the innermost dimension outward like an odometer. The first dimension
            // that does not wrap ends the step.
            while (--i >= 0)
            {
                if (aitDims[i].Next(ref aiDimsIn[i]))
                {
                    return true;
                }
            }

            // After every dimension has wrapped, all of them are reset, so the next call starts
            // the sequence again.
            Reset();
            return false;
        }
    }
}
