/*
 * Extension helpers for IList: copying a leading slice and a binary search for the first element
 * not below a value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Utils.Collections.ExtensionFunctions {
    public static class CollectionExtensionFunctions {
        /// <summary>
        /// Copies the first min(Count, n) items in list order, without sorting.
        /// </summary>
        public static T[] GetTopN<T>(this IList<T> collection, int n)
        {
            int cnt = Mathf.Min(collection.Count, n);
            T[] res = new T[cnt];
            for (int i = 0; i < cnt; ++i) {
                res[i] = collection[i];
            }
            return res;
        }

        public static int FindBucketIndexForValue<T>(this IList<T> collection, T val) where T : System.IComparable<T> {
            return collection.FindBucketIndexForValue<T>(val, 0, collection.Count - 1);
        }

        /// <summary>
        /// Expects ascending order and returns the lowest index in start..end whose item is &gt;=
        /// val, or -1. Example [1,3,5,7], val 4: mid 1 holds 3, go right; mid 2 holds 5, left half
        /// empty, so 2.
        /// </summary>
        public static int FindBucketIndexForValue<T>(this IList<T> collection, T val, int start, int end) where T : System.IComparable<T> {
            if(end < start) {
                return -1;
            }
            int mid = (start + end) / 2;
            if(collection[mid].CompareTo(val) >= 0) {
                int rval = collection.FindBucketIndexForValue<T>(val, start, mid - 1);
                return rval == -1 ? mid : Mathf.Min(mid, rval);
            }
            else {
                return collection.FindBucketIndexForValue<T>(val, mid + 1, end);
            }
        }
    }

}
