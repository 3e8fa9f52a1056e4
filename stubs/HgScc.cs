// A stand-in for the provider's managed helper class HgSccHelper.HgScc, which lives outside this
// module: the module holds one in an auto_handle and only ever disposes it.
using System;

namespace HgSccHelper
{
    public class HgScc : IDisposable
    {
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
