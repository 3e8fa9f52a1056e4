internal partial class Module1
{
    /// <summary>
    /// The SCC context's destructor: releases the HgScc its auto_handle at +0 holds.
    /// </summary>
    internal static unsafe void SccContextDestroy(SccContext* context)
    {
        AutoHandleReset((msclr.auto_handle*)context, null);
        HandleRootDestroy((dx*)context);
    }
}
