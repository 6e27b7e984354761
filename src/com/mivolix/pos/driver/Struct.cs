/*
 * Base for classes that keep a managed copy of a native struct beside an unmanaged block of the
 * same size. Subclasses implement CreatePtrToStruct to write the managed copy into the block, and
 * Update to read the block back. StructPointer writes before returning the pointer, while
 * GetPtrToStruct returns it as it is.
 */
namespace com.mivolix.pos.driver
{
    public abstract class Struct 
    {
        #region Protected Fields
        
        /// <summary>
        /// Allocated by each subclass constructor with the struct's marshaled size, and written by
        /// CreatePtrToStruct.
        /// </summary>
        protected System.IntPtr m_ptrToStruct;

        #endregion
        #region Public Properties

        public abstract int Size 
        {
            get;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Does not write the managed copy first. The block reflects the last write into it, not
        /// property changes made since then.
        /// </summary>
        public System.IntPtr GetPtrToStruct()
        {
            return m_ptrToStruct;
        }

        #endregion
        #region Internal Methods
        
        internal abstract void Update();

        internal abstract void CreatePtrToStruct();

        // What is handed to the DLL: the managed struct, written into the unmanaged block first.
        internal System.IntPtr StructPointer
        {
            get
            {
                CreatePtrToStruct();
                return m_ptrToStruct;
            }
        }

        #endregion
    }
}
