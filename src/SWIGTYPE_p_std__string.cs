/*
 * Holds a raw native pointer in a HandleRef tied to this wrapper; getCPtr turns a null wrapper
 * into a zero-pointer handle.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_std__string
{
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_std__string(IntPtr cPtr, bool futureUse)
    {
        swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Leaves a zero pointer with no owning object.
    /// </summary>
    protected SWIGTYPE_p_std__string()
    {
        swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_std__string obj)
    {
        return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
}
