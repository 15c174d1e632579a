/*
 * Base for bundle loads that can be yielded from a Unity coroutine: MoveNext polls IsDone, and a
 * null Current makes the coroutine wait one frame before polling again.
 */
using System.Collections;

namespace BRIBERO.AssetBundles
{
    public abstract class BundleLoadOperation : IEnumerator
    {
        /// <returns>"true" if you have to yield again</returns>
        public abstract bool Update();

        public abstract float Progress();

        public abstract bool IsDone();

        #region IEnumarator implementation

        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        #endregion		
    }
}
