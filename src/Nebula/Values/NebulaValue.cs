using System;
using Nebula.Internal;

namespace Nebula.Values
{
    /// <summary>
    /// this class is a wrapper around a rust value-type object and should be inherited from to create a value-type wrapper which can be used in a Nebula context (e.g. for logging events)
    /// </summary>
    public abstract class NebulaValue: IDisposable
    {
        protected delegate IntPtr HandleCreator();
    protected delegate int HandleDestroyer(IntPtr handle);
    private HandleDestroyer m_DestroyHandleDelegate = null;
    protected IntPtr m_ObjectHandle = IntPtr.Zero;

        /// <summary>
        /// initialize your derived class by using this constructor and forward it the rust "ptr_new" function pointer as a construction parameter and the rust "ptr_destroy" function pointer as a destructor parameter
        /// </summary>
        protected NebulaValue(HandleCreator creator, HandleDestroyer destroyer)
        {
            m_ObjectHandle = creator();
            // On failure the destroyer is not stored; Dispose then never calls it because the
            // handle stays zero.
            if (m_ObjectHandle == IntPtr.Zero) {
                Utils.LogError("couldn't create rust value object");
                return;
            }

            m_DestroyHandleDelegate = destroyer;
        }

        /// <summary>
        /// Frees the native object if the caller never called Dispose.
        /// </summary>
        ~NebulaValue()
        {
            Dispose();
        }

        /// <returns>true if the object creation was successful and the rust value object still exists, false otherwise</returns>
        public bool IsValid 
        {
            get { return (m_ObjectHandle != IntPtr.Zero); }
        }

        /// <summary>
        /// Zeroing the handle makes repeated Dispose calls, including from the finalizer, no-ops.
        /// </summary>
        public void Dispose() 
        { 
            if (m_ObjectHandle != IntPtr.Zero) { 
                Utils.CheckRustResult(m_DestroyHandleDelegate(m_ObjectHandle)); 
                m_ObjectHandle = IntPtr.Zero; 
            } 
        }

        /// <summary>
        /// Hands ownership of the handle to the caller: the wrapper becomes invalid and will not
        /// destroy it.
        /// </summary>
        public IntPtr Unwrap() 
        { 
            IntPtr objHandle = m_ObjectHandle; 
            m_ObjectHandle = IntPtr.Zero; 
            return objHandle; 
        }
    }
}
