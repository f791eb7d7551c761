/*
 * Connects .NET event handlers to a COM component's outgoing event interface through the
 * connection-point protocol. Each add method lazily finds the connection point, creates a fresh
 * sink helper, advises it and stores the returned cookie with the handler. Each remove method
 * finds the first helper holding an equal delegate, unadvises its cookie and, when it was the last
 * helper, releases the connection point and drops the list. Dispose or the finalizer unadvises
 * whatever helpers remain. All of these serialize on a lock over the provider instance, because
 * they share the connection point and helper list.
 */
namespace SCPLib
{
  internal sealed partial class _IMySCPEvents_EventProvider : _IMySCPEvents_Event, System.IDisposable
  {
    /// <summary>
    /// Set once by the constructor and kept for the provider's lifetime; Init asks it for the
    /// connection point on every first subscription.
    /// </summary>
    private System.Runtime.InteropServices.UCOMIConnectionPointContainer
      m_ConnectionPointContainer;

    /// <summary>
    /// One entry per successful add, each holding its own cookie. It is null until the first add
    /// and again after the last remove or cleanup, and it is non-null exactly when
    /// m_ConnectionPoint is.
    /// </summary>
    private System.Collections.ArrayList m_aEventSinkHelpers;

    /// <summary>
    /// Null means no live subscription. The add methods test this field to decide whether Init must
    /// run, and Cleanup tests it to decide whether there is anything to undo.
    /// </summary>
    private System.Runtime.InteropServices.UCOMIConnectionPoint
      m_ConnectionPoint;

    /// <summary>
    /// Called only under the lock, from an add method that found no connection point. It sets the
    /// connection point and a new empty helper list together so that the two fields stay in step.
    /// </summary>
    private void Init()
    {
      System.Runtime.InteropServices.UCOMIConnectionPoint pCP = null;
      // Interface ID of the event interface being looked up, built from its sixteen raw bytes; it
      // is a local because FindConnectionPoint takes it by ref.
      System.Guid IID_DIMySCPEvents =
        new System.Guid(new byte[] { 111, 25, 247, 246, 92, 188, 80, 69, 167, 11, 128, 191,
          60, 7, 79, 36 });
      // If the container has no such connection point, the exception propagates out of the calling
      // add method; the lock is still released by its finally block.
      this.m_ConnectionPointContainer.FindConnectionPoint(
        ref IID_DIMySCPEvents, out pCP);
      this.m_ConnectionPoint = (System.Runtime.InteropServices.UCOMIConnectionPoint)
        pCP;
      // Created only after the lookup succeeds, so a failed lookup leaves both fields null and the
      // next add simply tries again.
      this.m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Subscribing the same handler twice advises two separate helpers, so it will be called twice
    /// and needs two removes.
    /// </summary>
    public void add_OnError(
      SCPLib._IMySCPEvents_OnErrorEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // The first subscription, or the first one after everything was removed, reconnects here.
        if (this.m_ConnectionPoint == null)
          this.Init();
        // A new helper per handler gives every subscription its own cookie, which lets a single
        // handler be unadvised without touching the others.
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        // If Advise throws, the helper is never stored, so the list does not gain an entry without
        // a cookie.
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnErrorDelegate = handler;
        // Only reached after Advise succeeded, so every listed helper has a valid cookie for
        // Unadvise.
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removing a handler that was never added, or one already removed, finds no match and changes
    /// nothing.
    /// </summary>
    public void remove_OnError(
      SCPLib._IMySCPEvents_OnErrorEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        // Count is read before the loop. Indexing stays in range because the loop breaks right
        // after the single RemoveAt.
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          // The null test skips helpers made by the other add methods, since only this event's
          // field is set on them. Delegate Equals matches on the same target and method, not only
          // the same instance.
          if (sinkHelper.m_OnErrorDelegate != null &&
            sinkHelper.m_OnErrorDelegate.Equals(handler))
          {
            // Only the first matching helper is removed. For example, with handler A added twice,
            // one remove leaves one helper, and A still fires once.
            this.m_aEventSinkHelpers.RemoveAt(index);
            // Removing the cookie from the component stops further callbacks to this helper; the
            // helper was already taken out of the list on the line above.
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            // Count is the size before removal, so 1 means the list is now empty. For example,
            // after adding A, B and C, removing B (count 3) keeps the connection; removing C and
            // then A (count 1) tears it down.
            if (count == 1)
            {
              // With nobody subscribed, the runtime-callable wrapper for the connection point is
              // released rather than left to the garbage collector.
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              // Nulling both fields restores the state before the first add, so the next add runs
              // Init again.
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            // Stops after one match, so duplicates need one remove call each.
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError; only the helper field that holds the handler differs.
    /// </summary>
    public void add_OnDifferentFingerprint(
      SCPLib._IMySCPEvents_OnDifferentFingerprintEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnDifferentFingerprintDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same matching and teardown as remove_OnError, testing the fingerprint-mismatch field.
    /// </summary>
    public void remove_OnDifferentFingerprint(
      SCPLib._IMySCPEvents_OnDifferentFingerprintEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnDifferentFingerprintDelegate != null &&
            sinkHelper.m_OnDifferentFingerprintDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError, storing the handler in the absent-fingerprint field.
    /// </summary>
    public void add_OnAbsentFingerprint(
      SCPLib._IMySCPEvents_OnAbsentFingerprintEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnAbsentFingerprintDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same as remove_OnError, matching on the absent-fingerprint field.
    /// </summary>
    public void remove_OnAbsentFingerprint(
      SCPLib._IMySCPEvents_OnAbsentFingerprintEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnAbsentFingerprintDelegate != null &&
            sinkHelper.m_OnAbsentFingerprintDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError, storing the handler in the process-file field.
    /// </summary>
    public void add_OnProcessFile(
      SCPLib._IMySCPEvents_OnProcessFileEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnProcessFileDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same as remove_OnError, matching on the process-file field.
    /// </summary>
    public void remove_OnProcessFile(
      SCPLib._IMySCPEvents_OnProcessFileEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnProcessFileDelegate != null &&
            sinkHelper.m_OnProcessFileDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError, storing the handler in the disconnect field.
    /// </summary>
    public void add_OnDisconnect(
      SCPLib._IMySCPEvents_OnDisconnectEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnDisconnectDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same as remove_OnError, matching on the disconnect field.
    /// </summary>
    public void remove_OnDisconnect(
      SCPLib._IMySCPEvents_OnDisconnectEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnDisconnectDelegate != null &&
            sinkHelper.m_OnDisconnectDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError, storing the handler in the authorization field.
    /// </summary>
    public void add_OnAuthorization(
      SCPLib._IMySCPEvents_OnAuthorizationEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnAuthorizationDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same as remove_OnError, matching on the authorization field.
    /// </summary>
    public void remove_OnAuthorization(
      SCPLib._IMySCPEvents_OnAuthorizationEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnAuthorizationDelegate != null &&
            sinkHelper.m_OnAuthorizationDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same steps as add_OnError, storing the handler in the connect field.
    /// </summary>
    public void add_OnConnect(
      SCPLib._IMySCPEvents_OnConnectEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if (this.m_ConnectionPoint == null)
          this.Init();
        SCPLib._IMySCPEvents_SinkHelper sinkHelper =
          new SCPLib._IMySCPEvents_SinkHelper();
        int dwCookie = 0;
        this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
        sinkHelper.m_dwCookie = dwCookie;
        sinkHelper.m_OnConnectDelegate = handler;
        this.m_aEventSinkHelpers.Add(sinkHelper);
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same as remove_OnError, matching on the connect field.
    /// </summary>
    public void remove_OnConnect(
      SCPLib._IMySCPEvents_OnConnectEventHandler handler)
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // No helper list before the first add or after the last remove: nothing to remove.
        int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
        for (int index = 0; index < count; ++index)
        {
          SCPLib._IMySCPEvents_SinkHelper sinkHelper =
            (SCPLib._IMySCPEvents_SinkHelper)this.m_aEventSinkHelpers[index];
          if (sinkHelper.m_OnConnectDelegate != null &&
            sinkHelper.m_OnConnectDelegate.Equals(handler))
          {
            this.m_aEventSinkHelpers.RemoveAt(index);
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
            if (count == 1)
            {
              System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
              this.m_ConnectionPoint = (
                System.Runtime.InteropServices.UCOMIConnectionPoint)null;
              this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
            }
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// The cast throws at construction if the object does not expose the connection-point container
    /// interface. No connection point is looked up until the first add.
    /// </summary>
    public _IMySCPEvents_EventProvider(object container)
    {
      this.m_ConnectionPointContainer =
        (System.Runtime.InteropServices.UCOMIConnectionPointContainer)container;
    }

    public void Dispose()
    {
      // Runs the finalizer's cleanup now, then suppresses finalization so the garbage collector
      // does not run it a second time.
      this.Cleanup();
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only if Dispose was not called, because Dispose suppresses finalization.
    /// </summary>
    ~_IMySCPEvents_EventProvider()
    {
      this.Cleanup();
    }

    /// <summary>
    /// Cuts every helper's subscription and releases the connection point, as the last remove
    /// does. Errors are ignored, since the component may already be gone when the finalizer runs.
    /// </summary>
    private void Cleanup()
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        // Nothing is subscribed, either never or no longer, so there is nothing to unadvise or
        // release; a second call returns here.
        if (this.m_ConnectionPoint == null)
          return;
        // Unadvises every remaining helper whatever its event. If one Unadvise throws, the catch
        // below skips the rest, including the release.
        foreach (SCPLib._IMySCPEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
          this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
        // Released only after all cookies are unadvised, since Unadvise needs the live connection
        // point.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
        this.m_ConnectionPoint = (System.Runtime.InteropServices.UCOMIConnectionPoint)null;
        // Leaves the provider in its initial state, so a later add could reconnect through Init.
        this.m_aEventSinkHelpers = (System.Collections.ArrayList)null;
      }
      catch (System.Exception)
      {
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }
  }
}
