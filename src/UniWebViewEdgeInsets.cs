/*
 * Holds four integer insets with value equality: Equals compares top, left, bottom and right, and
 * the == and != operators route through Equals after handling null.
 */
using System;
using UnityEngine;

[Serializable]
public class UniWebViewEdgeInsets {
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override int GetHashCode() {
        // Hashes the sum of the fields, so (1,2,3,4) and (4,3,2,1) share a hash, while equal
        // insets always hash alike.
        return (top + left + bottom + right).GetHashCode();
    }
    public override bool Equals(object obj)  {
        // See if the input argument is null or is a different type.
        if (obj == null || GetType() != obj.GetType())
        {
            return false; 
        }

        UniWebViewEdgeInsets other = (UniWebViewEdgeInsets)obj;
        return (top == other.top && left == other.left && bottom == other.bottom && right == other.right);
    }

    public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        // A null left side equals only another null; a null right side makes Equals return false.
        if (object.ReferenceEquals(inset1, null)) {
            return object.ReferenceEquals(inset2, null);
        }
        return inset1.Equals(inset2);
    }

    public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        return !(inset1 == inset2);
    }
}
