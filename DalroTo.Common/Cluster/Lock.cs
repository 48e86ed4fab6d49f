/*
 * Holds a Monitor lock on the given object from construction until Dispose, so wrapping code in a
 * using block over a Lock guards it; the thread that created the Lock must dispose it.
 */
using System;

namespace DalroTo.Common.Cluster
{
    class Lock : IDisposable
    {
                 
        private object m_pObject;

         public Lock(object pObject)
        {
            m_pObject = pObject;

            System.Threading.Monitor.Enter(m_pObject);
        }

        private void Release()
        {
            System.Threading.Monitor.Exit(m_pObject);
        }

        protected virtual void Dispose(bool disposing) 
        {
	        if (disposing)
	        {
                System.Threading.Monitor.Exit(m_pObject);
	        }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


    }
}
