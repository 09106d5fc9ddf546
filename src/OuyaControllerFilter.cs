using System.Collections.Generic;

/**
* Filters out noise in the OUYA controller input to create a more stable reading.
* It works by passing initial values on as-is until it detects that the axis
* has fallen below a reliable input floor.  After that it re-maps the falling values
* to the slowly increasing noisy values.  Once it hits the noisy floor it passes
* values through unchanged again.
*/
public class OuyaControllerFilter {

    // Bucket for storing the filter associated with each controller axis
    // Index key is Controller ID
    // Value is the list of axis filters for that controller
    private Dictionary<int, List<Filter>> mFilters = new Dictionary<int, List<Filter>>();

    /**
    * Returns the filtered value for a given axis.
    */
    public float getFilteredAxisValue(int id, int axis, float rawValue)
    {
        Filter filter = getFilter(id, axis, rawValue);
        return filter.filter(rawValue);
    }

    /**
    * Returns the one {#link Filter} for a particular axis.  This is determined
    * by combining the axis number (0-3) and the sign (positive or negative)
    * The lookup table is therefore:
    *       0: left joystick, x axis, negative value
    *       1: left joystick, x axis, positive value
    *       2: left joystick, y axis, negative value
    *       3: left joystick, y axis, positive value
    *       4: right joystick, x axis, negative value
    *       5: right joystick, x axis, positive value
    *       6: right joystick, y axis, negative value
    *       7: right joystick, y axis, positive value
    */
    private Filter getFilter(int id, int axis, float rawValue)
    {
        List<Filter> filterList = null;
        
        // A controller id seen for the first time gets an empty list here, and its filters are
        // created lazily below.
        if (mFilters.ContainsKey(id))
            filterList = mFilters[id];

        if (null == filterList)
        {
            filterList = new List<Filter>();
            mFilters[id] = filterList;
        }

        // Each axis gets two filter slots, one per sign. Axis 1 with a positive value maps to
        // index 3, and a raw value of exactly 0 counts as negative.
        int newIndex = axis*2 + (rawValue > 0 ? 1 : 0);
        // Pads the list with nulls so that newIndex is valid. For example, with Count 2 and
        // newIndex 5, four entries are added, bringing Count to 6.
        if (newIndex > filterList.Count - 1) {
            int toAdd = newIndex - (filterList.Count - 1);
            for (int i = 0; i < (toAdd); ++i)
                filterList.Add(null);
        }

        Filter ret = filterList[newIndex];
        
        if (ret == null)
        {
            ret = new Filter();
            filterList[newIndex] = ret;
        }

        return ret;
    }


    /**
    * Individual instance of a filter that processes axis inputs.
    */
    protected class Filter {
        /// <summary>
        /// A closed range [mMinVal, mMaxVal] of magnitudes seen so far, linked to the next higher
        /// range.
        /// </summary>
        private class Bucket 
        {
            public Bucket(float initialValue) 
            {
                mMinVal = mMaxVal = initialValue;
            }

            public float mMinVal;
            public float mMaxVal;
            public Bucket next;
        }

        private Bucket mBuckets; // Linked Chain of Buckets

        private bool mIsOuyaController;

        public Filter() {
            mIsOuyaController = true;
        }

        // This function handles inserting the raw value into the linked lists and scaling the value if needed
        // This has three possible return values, The raw value, the Min, or Max of the bucket / bucket linked list
        public float filter(float rawValue)
        {
            if (!mIsOuyaController)
            {
                return rawValue;
            }

            // Zero is treated as negative. Since 0 times -1 is still 0, the bucket search below
            // always works on non-negative magnitudes.
            float sign = (rawValue > 0 ? 1.0f : -1.0f);
            // Use an absolute-value
            rawValue = rawValue * sign;

            Bucket b = mBuckets; // init to head;
            Bucket last = null; // init to null for now

            bool mInsert = false;

            // Buckets are kept sorted by value and do not overlap. A value below a bucket's
            // minimum is inserted as a new bucket ahead of it. A value inside a range reuses that
            // bucket. A value past every range is appended at the end.
            while (true) // Find the spot for the bucket
            {
                if (b == null) {
                    // Handle Special Case
                    // No Buckets / Buckets Exhausted - No matching buckets
                    // Add To Empty Bucket
                    //      or
                    // Add To End of LinkedList

                    Bucket n = new Bucket(rawValue);

                    if (last != null)
                    {
                        last.next = n;
                    }
                    else
                    {
                        mBuckets = n;
                    }
                    mInsert = true;
                    break;
                }

                if (rawValue < b.mMinVal) {
                    Bucket n = new Bucket(rawValue);
                    if (last != null)
                    {
                        last.next = n;
                    }
                    else
                    {
                        mBuckets = n;
                    }
                    n.next = b;
                    mInsert = true;
                    break;
                }

                if (rawValue >= b.mMinVal && rawValue <= b.mMaxVal) {
                    break;
                }
                last = b;
                b = b.next;
            }

            // Only an insert can create buckets that are close together. After merging them, the
            // search below looks again for the bucket that now holds the value.
            if (mInsert) {
                // reset bucket list
                b = mBuckets; 
                while (b != null) {
                    // Neighbours whose gap is under 0.05 are merged, so 0.30-0.40 followed by
                    // 0.42-0.50 becomes 0.30-0.50. The loop stays on b so that it can absorb
                    // several neighbours in a row.
                    if (b.next != null && b.next.mMinVal - b.mMaxVal < 0.05f) {
                        // Since they are within 0.05, join into one bucket
                        b.mMaxVal = b.next.mMaxVal;
                        b.next = b.next.next;
                    } else {
                        b = b.next;
                    }
                }

                // Reset bucket list
                b = mBuckets;
                while (b != null) {
                    if (b.mMaxVal >= rawValue)
                    {
                        // Found it!
                        break;
                    }
                    b = b.next;
                }
            }

            // The last bucket always passes its value through unchanged. Any earlier bucket
            // stretches its range so that it reaches the next bucket's minimum.
            if (b.next != null) { // If a subsequent bucket exists, then scale
                // A zero-width or near-zero bucket would divide by zero, or close to it, so it
                // returns its minimum instead.
                if (b.mMaxVal == b.mMinVal || b.mMaxVal < 0.001f) {
                    rawValue = b.mMinVal;
                } else {
                    // Scales our distance between:
                    //   this buckets maximum and subsequent buckets minimum:
                    // by
                    //   our distance from the current buckets minimum
                    // normalized by
                    //  its current max
                    rawValue = b.mMinVal + ( (rawValue - b.mMinVal) * (b.next.mMinVal - b.mMinVal) / (b.mMaxVal - b.mMinVal) );
                }
            }

            // Restores the sign that was taken off at the start.
            return (rawValue * sign);
        }
    }
}
