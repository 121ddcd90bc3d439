/*
 * Maps a C-style simapi2 API onto managed connection, node and tag objects. Native structs keep a
 * GCHandle in their first word, and the ...Root helpers allocate, read and free that handle.
 * Container and owner-slot helpers work on raw pointers: a move copies the pointer and nulls the
 * source, and allocation sends 4096 bytes or more to AllocateLarge, smaller nonzero sizes to
 * malloc, and zero to null. Times cross the boundary as Unix seconds, with -1 or any negative
 * value meaning invalid. The CRT section shares static state across app domains: a domain count,
 * once-only unload flags, a reference-counted lock, and a load-error message kept in a GCHandle so
 * a failed load can report the step that failed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CppConnection = simapi2_connection_struct;
using CppTag = simapi2_tag_struct;
using CppNode = simapi2_node_struct;
using CppVector = simapi2_vector_struct;
using CppString = simapi2_string_struct;
using String = std.basic_string;
using TimeObservation = System.Int32;
using TimeUnix = System.Int64;
using TimeManaged = System.DateTime;

#region Helper Functions

partial class SimApiModule
{
    /// <summary>
    /// Adds whole seconds to UnixEpoch, so 90 becomes UnixEpoch plus 900,000,000 ticks (90 *
    /// TicksPerSecond), and the result has Utc kind.
    /// </summary>
    internal static TimeManaged UnixTimeToManagedTime(TimeUnix timeUnix)
    {
        // Any negative input, including the -1 that ManagedTimeToUnixTime returns for invalid
        // times, maps to tick 0. ManagedTimeToUnixTime turns tick 0 back into -1, so the invalid
        // marker survives a round trip.
        if (timeUnix < 0)
            return new TimeManaged(0L, DateTimeKind.Utc);

        // UNIX time is based on UTC I think
        var dateTime = TimeManaged.UnixEpoch;
        return dateTime.AddTicks(timeUnix * TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// Does the reverse conversion: converts to UTC, subtracts UnixEpoch and keeps whole seconds. A
    /// DateTime of Unspecified kind is treated as local time by ToUniversalTime, so callers should
    /// pass Utc values to avoid a time-zone shift.
    /// </summary>
    internal static TimeUnix ManagedTimeToUnixTime(TimeManaged timeManaged)
    {
        //
        // NOTE:    If the time value is invalid, simply return -1.
        //

        if (timeManaged.Ticks <= 0)
            return -1;

        // MaxValue counts as invalid just like tick 0, and both return -1.
        if (timeManaged == TimeManaged.MaxValue)
            return -1;

        // UNIX time is based on UTC I think
        var uniTime = timeManaged.ToUniversalTime();

        var dateTime = TimeManaged.UnixEpoch;
        var diff = uniTime - dateTime;
        // Integer division truncates toward zero. 1.5 seconds after the epoch (15,000,000 ticks)
        // gives 1, and 1.5 seconds before it gives -1, the same value used for invalid input.
        var unix = diff.Ticks / TimeSpan.TicksPerSecond;

        return unix;
    }
}

#endregion
#region Native to Managed

unsafe partial class SimApiModule
{
    #region Fields

    /// <summary>
    /// FixedAddressValueType keeps this static at one address so native code can hold a pointer to
    /// it. OnDomainUnload sets s_uninitialized to 1 through Interlocked.Exchange, so its unload
    /// work runs at most once until ResetUninitialized clears the flag.
    /// </summary>
    [FixedAddressValueType]
    internal static int s_uninitialized;
    /// <summary>
    /// Progress of vtable setup, returned to NotStarted by ResetInitializedVtables.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress s_initializedVtables;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress s_initializedPerProcess;
    /// <summary>
    /// Must be nonzero for OnDomainUnload to do anything, and ResetInitialized sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int s_initialized;
    [FixedAddressValueType]
    internal static bool s_isDefaultDomainInitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress s_initializedNative;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress s_initializedPerAppDomain;
    /// <summary>
    /// End of the app-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
    /// and equal pointers mean an empty list.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the shared lock object, or null when none exists. GetLockHandle boxes
    /// it back into a GCHandle.
    /// </summary>
    [FixedAddressValueType]
    internal static void* s_lockHandle;
    /// <summary>
    /// Counts InitializeLock calls not yet matched by UninitializeLock. RemoveLockRef frees the
    /// lock handle when the count reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int s_lockRefCount;
    /// <summary>
    /// Capacity of the app-domain exit list in entries, 32 after _initatexit_app_domain.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    /// <summary>
    /// Start of the app-domain exit list, stored in the form EncodePointer returns, so it must be
    /// passed through DecodePointer before use.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    #endregion
    #region Native imports

    /// <summary>
    /// Reverses EncodePointer, turning a stored exit-list pointer back into a usable address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Used by _initatexit_m and _initatexit_app_domain to store the exit-list start pointer in
    /// encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* _Ptr);

    [DllImport("libc", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* NewArray(ulong p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// ThrowLengthError and ThrowOutOfRange take a NUL-terminated message pointer.
    /// </summary>
    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowLengthError(sbyte* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowOutOfRange(sbyte* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Every allocation helper below sends nonzero sizes under 4096 bytes to this malloc binding.
    /// </summary>
    [DllImport("libc", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(ulong p0);

    /// <summary>
    /// CharMove uses this, and memmove allows the source and destination ranges to overlap.
    /// </summary>
    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __ExceptionPtrCopy(void* p0, void* p1);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __ExceptionPtrDestroy(void* p0);

    /// <summary>
    /// DeleteArray and delete both bind to free. Callers pass the block plus the sizeof of the
    /// released type as the second argument.
    /// </summary>
    [DllImport("libc", EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DeleteArray(void* p0, ulong p1);

    [DllImport("libc", EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0, ulong p1);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    /// <summary>
    /// Binds to C time: it returns seconds since the Unix epoch and, when the pointer is non-null,
    /// also stores the value there.
    /// </summary>
    [DllImport("libc", EntryPoint = "time", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _time64(long* p0);

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [DllImport("libc")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void** __current_exception_context();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void** __current_exception();

    #endregion
    #region Helper Functions

    /// <summary>
    /// Passing null only returns the current seconds, as simapi2_connectionReadBatchData does
    /// through _time64.
    /// </summary>
    internal static long Time64(long* _Time)
    {
        return _time64(_Time);
    }

    /// <summary>
    /// Placement form: it returns _Where unchanged, allocates nothing and ignores the size, so the
    /// caller must supply storage at least that large.
    /// </summary>
    internal static void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    internal static void ExceptionPtrDestroy(std.exception_ptr* t)
    {
        __ExceptionPtrDestroy(t);
    }

    /// <summary>
    /// Copies the exception held by _Rhs into t through the runtime and returns the destination so
    /// assignments can chain.
    /// </summary>
    [SpecialName]
    internal static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* t, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(t, _Rhs);
        return t;
    }

    internal static long StreamSizeMax()
    {
        return long.MaxValue;
    }

    internal static void* AllocateNew(ulong _Bytes)
    {
        return @new(_Bytes);
    }

    /// <summary>
    /// These container-base hooks do nothing: orphaning, swapping and proxy allocation have no
    /// bookkeeping to update here.
    /// </summary>
    internal static void ContainerBaseOrphanAll(std._Container_base0* t)
    {
    }

    internal static void ContainerBaseSwap(std._Container_base0* t, std._Container_base0* other)
    {
    }

    internal static void ContainerBaseAllocProxy(std._Container_base0* t, std._Fake_allocator* allocator)
    {
    }

    /// <summary>
    /// Copies only the first pointer-sized word of _Right into t.
    /// </summary>
    internal static std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* t, std._Iterator_base12* _Right)
    {
        *(void**)t = *(void**)_Right;
        return t;
    }

    /// <summary>
    /// Returns t unchanged, and FakeProxyRelease does nothing, matching the empty container-base
    /// hooks above.
    /// </summary>
    internal static std._Fake_proxy_ptr_impl* FakeProxyConstruct(std._Fake_proxy_ptr_impl* t, std._Fake_allocator* allocator, std._Container_base0* container)
    {
        return t;
    }

    internal static void FakeProxyRelease(std._Fake_proxy_ptr_impl* t)
    {
    }

    [SpecialName]
    internal static std.cs* AssignNoOp(std.cs* t, std.cs* other)
    {
        return t;
    }

    /// <summary>
    /// Reads the first 32-bit int of the item as its value-type tag, so that tag must stay at
    /// offset 0 of Item.
    /// </summary>
    internal static simapi2_value_type_enum simapi2_getValueType(Item* hItem)
    {
        return (simapi2_value_type_enum)(*(int*)hItem);
    }

    /// <summary>
    /// GetConnection and the getters after it reinterpret an opaque API handle as the internal type
    /// at the same address, without any check or conversion.
    /// </summary>
    internal static Connection* GetConnection(CppConnection* hConnection)
    {
        return (Connection*)(hConnection);
    }

    internal static Node* GetNode(CppNode* hNode)
    {
        return (Node*)(hNode);
    }

    internal static Tag* GetTag(CppTag* hTag)
    {
        return (Tag*)(hTag);
    }

    internal static Vector* GetVector(CppVector* hVector)
    {
        return (Vector*)(hVector);
    }

    internal static String* GetString(CppString* hString)
    {
        return (String*)(hString);
    }

    /// <summary>
    /// Casting Connection* to ConnectionRoot* requires the ConnectionRoot slot to sit at offset 0
    /// of Connection. If GetCurrentTime returns MinValue or MaxValue, the caller receives -1.
    /// </summary>
    internal static TimeUnix simapi2_connectionGetTimeCurrent(Connection* hConnection)
    {
        var conn = ConnectionRootGet((ConnectionRoot*)hConnection);
        var dt = conn.GetCurrentTime();
        return ManagedTimeToUnixTime(dt);
    }

    internal static object[] CreateObjectArray(int count)
    {
        return new object[count];
    }

    /// <summary>
    /// Used as an AssemblyResolve handler. It first looks for an already loaded assembly with the
    /// exact requested name, then probes for a DLL file beside the executing assembly.
    /// </summary>
    internal static Assembly ResolveAssembly(
        object __unnamed000,
        ResolveEventArgs args)
    {
        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
        var count = loadedAssemblies.Length;
        for (int i = 0; i < count; i++)
        {
            var assembly = loadedAssemblies[i];
            if (assembly.FullName == args.Name)
            {
                return assembly;
            }
        }

        var directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        var assemblyName = new AssemblyName(args.Name);
        var filePath = System.IO.Path.Combine(directory, assemblyName.Name + ".dll");

        // Any load failure, such as a missing file or a bad image, returns null so the runtime
        // reports its own resolve failure instead of an exception from the handler.
        try
        {
            return Assembly.LoadFile(filePath);
        }
        catch (Exception)
        {
            return null;
        }
    }

    #endregion
    #region simapi2 API functions

    /* The Following method return enumeration of type simapi2_status_enum, so there's no
        need to redefine the method to conform to the C style. */

    internal static simapi2_status_enum simapi2_initialize()
    {
        // Each call adds another subscription. Two initialize calls need two uninitialize calls
        // before the resolver stops running.
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

        return simapi2_status_enum.Success;
    }

    internal static simapi2_status_enum simapi2_uninitialize()
    {
        // Removes one subscription. Removing a handler that is not subscribed leaves the event
        // unchanged.
        AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;

        return simapi2_status_enum.Success;
    }

    internal static simapi2_status_enum simapi2_connectionClose(CppConnection* hConnection)
    {
        // A null handle is accepted, and Success is returned either way.
        if (hConnection != null)
        {
            // The destructor runs before free because it still reads the object's fields. After
            // this call the handle must not be used.
            ConnectionDestruct((Connection*)hConnection);
            delete(hConnection, (ulong)sizeof(Connection));
        }

        return simapi2_status_enum.Success;
    }

    /// <summary>
    /// The destructor always runs, and bit 0 of __exflag decides whether the memory is also freed:
    /// 0 destroys in place, 1 destroys and frees. The returned address is the same pointer even
    /// after free.
    /// </summary>
    internal static void* ConnectionScalarDelete(Connection* t, uint __exflag)
    {
        ConnectionDestruct(t);
        if ((__exflag & 1u) != 0u)
            delete(t, (ulong)sizeof(Connection));
        return t;
    }

    internal static simapi2_status_enum simapi2_connectionReadHistoricalData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, TimeObservation timeObservation, CppVector** phVector)
    {
        // Forwards to the extended read with a fixed index of 0 and options of 1u.
        return simapi2_connectionReadHistoricalDataEx(hConnection, phTags, uNumTags, timeObservation, 0, 1u, phVector);
    }

    /// <summary>
    /// Takes the observation time from _time64 and narrows it to the 32-bit TimeObservation before
    /// forwarding.
    /// </summary>
    internal static simapi2_status_enum simapi2_connectionReadBatchData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, CppVector** phVector)
    {
        // NOTE: This uses the current timestamp for what data should be acquired or created
        return simapi2_connectionReadBatchDataEx(hConnection, phTags, uNumTags, szBatch, (int)_time64(null), phVector);
    }

    internal static simapi2_status_enum simapi2_connectionWriteHistoricalData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, TimeObservation timeObservation, CppVector* phVector)
    {
        return simapi2_status_enum.NotImplementedError;
    }

    internal static simapi2_status_enum simapi2_connectionWriteHistoricalDataEx(CppConnection* hConnection, CppTag** phTags, uint uNumTags, TimeObservation timeObservation, int index, uint options, CppVector** phVector)
    {
        return simapi2_status_enum.NotImplementedError;
    }

    internal static simapi2_status_enum simapi2_connectionWriteBatchData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, CppVector* phVector)
    {
        return simapi2_status_enum.NotImplementedError;
    }

    internal static simapi2_status_enum simapi2_connectionWriteBatchDataEx(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, TimeObservation timeObservation, CppVector* phVector)
    {
        return simapi2_status_enum.NotImplementedError;
    }

    internal static simapi2_status_enum simapi2_connectionWriteDiscreteData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, TimeObservation timeObservation, CppVector** phVector)
    {
        return simapi2_status_enum.NotImplementedError;
    }

    internal static simapi2_status_enum simapi2_vectorFree(CppVector* hVector)
    {
        // Same null-tolerant pattern as simapi2_connectionClose. The element storage is tidied
        // first, because the Vector's fields can't be read after the block is freed.
        if (hVector != null)
        {
            ItemVectorTidy((std.ItemVector*)(hVector));
            delete(hVector, (ulong)sizeof(Vector));
        }

        return simapi2_status_enum.Success;
    }

    /// <summary>
    /// Follows the same __exflag rule as ConnectionScalarDelete: the item storage is always tidied
    /// and the block is freed only when bit 0 is set.
    /// </summary>
    internal static void* VectorScalarDelete(
        Vector* t, uint __exflag)
    {
        ItemVectorTidy((std.ItemVector*)t);
        if ((__exflag & 1u) != 0u)
            delete(t, (ulong)sizeof(Vector));
        return t;
    }

    /// <summary>
    /// Tidies the item storage but leaves the Vector block itself allocated, for vectors whose
    /// memory is owned elsewhere.
    /// </summary>
    internal static void VectorDestruct(Vector* __this)
    {
        ItemVectorTidy((std.ItemVector*)__this);
    }

    internal static simapi2_status_enum simapi2_stringCreate(sbyte* szString, CppString** phString)
    {
        // Both pointers are required, and InvalidArgumentError is returned before anything is
        // allocated.
        if (szString == null || phString == null)
            return simapi2_status_enum.InvalidArgumentError;

        // The malloc result may be null, and the branch below covers that case.
        var cppString = (String*)@new((ulong)sizeof(String));

        // success stays false only if StringConstruct throws. The finally then frees the raw
        // block, the exception keeps propagating, and *phString is not written.
        var success = false;
        String* result;
        try
        {
            if (cppString != null) { result = StringConstruct(cppString, szString); success = true; }
            else { result = null; success = true; }
        }
        finally
        {
            if (!success)
            {
                delete(cppString, (ulong)sizeof(String));
            }
        }

        *phString = (CppString*)result;

        // Success is also returned when malloc gave null, in which case *phString is null, so
        // callers test the handle itself.
        return simapi2_status_enum.Success;
    }

    #endregion
    #region Native containers and managed handles

    /// <summary>
    /// The first word of a MatrixPtr is its raw Matrix*. Reading it does not transfer ownership.
    /// </summary>
    internal static Matrix* MatrixPtrGet(
        std.MatrixPtr* __this)
    {
        return *(Matrix**)__this;
    }

    /// <summary>
    /// MatrixScalarDelete with 1u destroys and frees the matrix. The slot is not cleared, so the
    /// MatrixPtr must not be used again.
    /// </summary>
    internal static void MatrixPtrDestroy(
        std.MatrixPtr* hMatrix)
    {
        var t = *(Matrix**)hMatrix;
        if (t != null)
            MatrixScalarDelete(t, 1u);
    }

    /// <summary>
    /// The first word of a ConnectionRoot holds a GCHandle's IntPtr. This converts it back and
    /// casts the target, and the cast throws InvalidCastException if the target is some other type.
    /// </summary>
    [SecuritySafeCritical]
    internal static TALLADEX.Adapter.Connection ConnectionRootGet(ConnectionRoot* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        var target = handle.Target;

        return (TALLADEX.Adapter.Connection)target;
    }

    /// <summary>
    /// Same read as ConnectionRootGet. Neither method changes the handle.
    /// </summary>
    [SecuritySafeCritical]
    internal static TALLADEX.Adapter.Connection ConnectionRootDeref(ConnectionRoot* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        var target = handle.Target;

        return (TALLADEX.Adapter.Connection)target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ConnectionRootFree(ConnectionRoot* t)
    {
        // Frees the handle and then zeroes the slot so it no longer holds a released handle value.
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        handle.Free();
        (*(void**)t) = null;
    }

    /// <summary>
    /// GCHandle.Alloc makes a normal handle that keeps the connection reachable until
    /// ConnectionRootFree. Any value already in the slot is overwritten without being freed, so
    /// each Set needs a matching Free.
    /// </summary>
    internal static ConnectionRoot* ConnectionRootSet(ConnectionRoot* __this, TALLADEX.Adapter.Connection connection)
    {
        var hGCHandle = GCHandle.Alloc(connection);
        var handle = (IntPtr)hGCHandle;
        (*(void**)__this) = handle.ToPointer();
        return __this;
    }

    internal static Tag* TagPtrGet(
        std.TagPtr* __this)
    {
        return *(Tag**)__this;
    }

    /// <summary>
    /// TagPtr owns its tag: a non-null pointer is destroyed and freed, and the slot is left as it
    /// was.
    /// </summary>
    internal static void TagPtrDestroy(
        std.TagPtr* __this)
    {
        Tag* __ptr = *(Tag**)__this;
        if (__ptr != null)
        {
            TagDestruct(__ptr);
            delete(__ptr, (ulong)sizeof(Tag));
        }
    }

    internal static Node* NodePtrGet(
        std.NodePtr* __this)
    {
        return *(Node**)__this;
    }

    /// <summary>
    /// Same owning pattern as TagPtrDestroy, for nodes.
    /// </summary>
    internal static void NodePtrDestroy(
        std.NodePtr* __this)
    {
        Node* __ptr = *(Node**)__this;
        if (__ptr != null)
        {
            NodeDestruct(__ptr);
            delete(__ptr, (ulong)sizeof(Node));
        }
    }

    internal static std.NodePtr* NodePtrVectorAt(std.NodePtrVector* t, ulong _Pos)
    {
        // The vector's first word is its begin pointer, and the elements are 8 bytes apart, so
        // _Pos 3 gives begin + 24. There is no bounds check, so _Pos must be below the element
        // count.
        return (std.NodePtr*)(*(byte**)t + _Pos * 8ul);
    }

    internal static void NodePtrVectorPushBack(
        std.NodePtrVector* __this,
        std.NodePtr* _Val)
    {
        NodePtrVectorEmplaceBack(__this, _Val);
    }

    /// <summary>
    /// Destruction is entirely the tidy step, which releases the element storage.
    /// </summary>
    internal static void NodePtrVectorDestroy(std.NodePtrVector* __this)
    {
        NodePtrVectorTidy(__this);
    }

    internal static std.TagPtr* TagPtrVectorAt(std.TagPtrVector* t,
        ulong _Pos)
    {
        return (std.TagPtr*)(*(byte**)t + _Pos * 8ul);
    }

    internal static void TagPtrVectorPushBack(
        std.TagPtrVector* __this,
        std.TagPtr* _Val)
    {
        TagPtrVectorEmplaceBack(__this, _Val);
    }

    internal static void TagPtrVectorDestroy(std.TagPtrVector* __this)
    {
        TagPtrVectorTidy(__this);
    }

    /// <summary>
    /// NodeRoot uses the same GCHandle-in-first-word scheme as ConnectionRoot, with an INode
    /// target.
    /// </summary>
    [SecuritySafeCritical]
    internal static TALLADEX.Base.INode NodeRootGet(
        NodeRoot* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.INode)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void NodeRootFree(
        NodeRoot* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        gchandle.Free();
        *(void**)hGCHandle = null;
    }

    /// <summary>
    /// Like ConnectionRootSet, this overwrites the slot without freeing an earlier handle, so pair
    /// each Set with NodeRootFree.
    /// </summary>
    internal static NodeRoot* NodeRootSet(NodeRoot* __this, TALLADEX.Base.INode node)
    {
        var hGCHandle = GCHandle.Alloc(node);
        var handle = (IntPtr)hGCHandle;
        *(void**)__this = handle.ToPointer();
        return __this;
    }

    /// <summary>
    /// TagRawVector holds non-owning Tag* entries with an 8-byte stride. Its range destroy helpers
    /// do nothing, so the tags outlive the vector.
    /// </summary>
    internal static Tag** TagRawVectorAt(std.TagRawVector* t, ulong _Pos)
    {
        return (Tag**)(*(byte**)t + _Pos * 8ul);
    }

    internal static void TagRawVectorPushBack(
        std.TagRawVector* __this,
        Tag** _Val)
    {
        TagRawVectorEmplaceBack(__this, _Val);
    }

    internal static void TagRawVectorDestroy(std.TagRawVector* __this)
    {
        TagRawVectorTidy(__this);
    }

    /// <summary>
    /// TagRoot uses the same GCHandle scheme with an ITag target, and TagRootGet and TagRootDeref
    /// read it identically.
    /// </summary>
    [SecuritySafeCritical]
    internal static TALLADEX.Base.ITag TagRootGet(
        TagRoot* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.ITag)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Base.ITag TagRootDeref(
        TagRoot* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.ITag)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void TagRootFree(
        TagRoot* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        gchandle.Free();
        *(void**)hGCHandle = null;
    }

    /// <summary>
    /// Each Set allocates a new handle and needs a matching TagRootFree.
    /// </summary>
    internal static TagRoot* TagRootSet(TagRoot* __this, TALLADEX.Base.ITag tag)
    {
        var hGCHandle = GCHandle.Alloc(tag);
        var handle = (IntPtr)hGCHandle;
        *(void**)__this = handle.ToPointer();
        return __this;
    }

    /// <summary>
    /// Hands ownership to the caller and nulls the slot, so a later VectorPtrDestroy on the slot
    /// does nothing.
    /// </summary>
    internal static Vector* VectorPtrRelease(
        std.VectorPtr* t)
    {
        var result = *(Vector**)t;
        *(Vector**)t = null;
        return result;
    }

    internal static Vector* VectorPtrGet(
        std.VectorPtr* scl_val)
    {
        return *(Vector**)scl_val;
    }

    internal static Vector* VectorPtrDeref(
        std.VectorPtr* scl_val)
    {
        return *(Vector**)scl_val;
    }

    /// <summary>
    /// A non-null vector has its item storage tidied and its block freed. The slot keeps its old
    /// value afterwards.
    /// </summary>
    internal static void VectorPtrDestroy(
        std.VectorPtr* scl_val)
    {
        Vector* ptr = *(Vector**)scl_val;
        if (ptr != null)
        {
            ItemVectorTidy((std.ItemVector*)ptr);
            delete(ptr, (ulong)sizeof(Vector));
        }
    }

    internal static std.VectorPtr* VectorArrayAt(std.VectorArray* t, ulong _Idx)
    {
        // The VectorArray's first word points to an array of VectorPtr slots 8 bytes apart, so
        // _Idx 2 gives base + 16.
        return (std.VectorPtr*)(*(byte**)t + _Idx * 8ul);
    }

    internal static void VectorArrayDestroy(
        std.VectorArray* __this)
    {
        // A null array is skipped. A non-null one goes to VectorPtrArrayDelete with flag 3u.
        var ptr = *(std.VectorPtr**)__this;
        if (ptr != null)
            VectorPtrArrayDelete(ptr, 3u);
    }

    internal static Item* ItemVectorAt(
        std.ItemVector* t,
        ulong _Pos)
    {
        // Uses a stride of sizeof(Item), unlike the fixed 8 bytes used for pointer vectors.
        // ItemVectorAtConst computes the same address.
        return (Item*)(*(byte**)t + _Pos * (ulong)sizeof(Item));
    }

    internal static Item* ItemVectorAtConst(
        std.ItemVector* t,
        ulong _Pos)
    {
        return (Item*)(*(byte**)t + _Pos * (ulong)sizeof(Item));
    }

    internal static void ItemVectorDestroy(std.ItemVector* t)
    {
        ItemVectorTidy(t);
    }

    internal static std.ItemAllocator* ItemAllocatorIdentity(
        std.ItemAllocator* __this)
    {
        return __this;
    }

    internal static std.basic_string* StringMoveAssign(
        std.basic_string* __this,
        std.basic_string* _Right)
    {
        // The self check matters: tidying __this first would discard the very contents
        // StringTakeContents is about to take.
        if (__this != _Right)
        {
            StringTidy(__this);
            StringTakeContents(__this, _Right);
        }
        return __this;
    }

    internal static std.CharAllocator* CharAllocatorIdentity(
        std.CharAllocator* __this)
    {
        return __this;
    }

    internal static void StringValDestruct(
        std.er* __this)
    {
    }

    internal static void StringBxDestruct(
        std.ev* __this)
    {
    }

    /// <summary>
    /// Returns the same address viewed as std.ey*, which MatrixDelete receives as __this and does
    /// not use.
    /// </summary>
    internal static std.ey* MatrixPairGetDeleter(
        std.ex* t)
    {
        return (std.ey*)t;
    }

    internal static void MatrixDelete(
        std.ey* __this,
        Matrix* _Ptr)
    {
        // A null pointer is ignored. Otherwise the matrix is destroyed and freed through
        // MatrixScalarDelete with 1u.
        if (_Ptr != null)
            MatrixScalarDelete(_Ptr, 1u);
    }

    internal static std.fa* TagPairGetDeleter(
        std.ez* t)
    {
        return (std.fa*)t;
    }

    internal static void TagDelete(
        std.fa* __this,
        Tag* _Ptr)
    {
        // Same destroy-then-free order as TagPtrDestroy. The deleter argument carries no data that
        // is read.
        if (_Ptr != null)
        {
            TagDestruct(_Ptr);
            delete(_Ptr, (ulong)sizeof(Tag));
        }
    }

    internal static std.fc* NodePairGetDeleter(
        std.fb* t)
    {
        return (std.fc*)t;
    }

    internal static void NodeDelete(
        std.fc* __this,
        Node* _Ptr)
    {
        if (_Ptr != null)
        {
            NodeDestruct(_Ptr);
            delete(_Ptr, (ulong)sizeof(Node));
        }
    }

    /// <summary>
    /// Allocator accessors like this one return the container's own address cast to the allocator
    /// type.
    /// </summary>
    internal static std.NodePtrAllocator* NodePtrVectorGetAllocator(std.NodePtrVector* t)
    {
        return (std.NodePtrAllocator*)t;
    }

    internal static void NodePtrVectorDestroyRange(std.NodePtrVector* __this, std.NodePtr* _First, std.NodePtr* _Last)
    {
    }

    internal static ulong NodePtrVectorMaxSize(std.NodePtrVector* anonymous_0)
    {
        // 2305843009213693951 is ulong.MaxValue / 8 (2^61 − 1), the largest count whose size at 8
        // bytes per element still fits in a ulong.
        return 2305843009213693951ul;
    }

    internal static std.TagPtrAllocator* TagPtrVectorGetAllocator(std.TagPtrVector* t)
    {
        return (std.TagPtrAllocator*)t;
    }

    internal static void TagPtrVectorDestroyRange(std.TagPtrVector* __this, std.TagPtr* _First, std.TagPtr* _Last)
    {
    }

    internal static ulong TagPtrVectorMaxSize(std.TagPtrVector* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.TagRawAllocator* TagRawVectorGetAllocator(std.TagRawVector* t)
    {
        return (std.TagRawAllocator*)t;
    }

    internal static void TagRawVectorDestroyRange(std.TagRawVector* __this, Tag** _First, Tag** _Last)
    {
    }

    internal static ulong TagRawVectorMaxSize(std.TagRawVector* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.fh* VectorPairGetDeleter(std.fg* t)
    {
        return (std.fh*)t;
    }

    internal static void VectorDelete(
        std.fh* __this,
        Vector* _Ptr)
    {
        if (_Ptr != null)
        {
            ItemVectorTidy((std.ItemVector*)_Ptr);
            delete(_Ptr, (ulong)sizeof(Vector));
        }
    }

    internal static std.fj* VectorArrayPairGetDeleter(std.fi* t)
    {
        return (std.fj*)t;
    }

    internal static std.CharAllocator* StringGetAllocator(std.basic_string* __this)
    {
        return (std.CharAllocator*)__this;
    }

    internal static std.CharAllocator* StringGetAllocatorConst(std.basic_string* t)
    {
        return (std.CharAllocator*)t;
    }

    internal static void StringMoveAssignEqual(
        std.basic_string* __this,
        std.basic_string* _Right,
        std._Equal_allocators __formal)
    {
        StringTidy(__this);
        StringTakeContents(__this, _Right);
    }

    internal static void StringBxtyDestruct(std.ev._Bxty* __this)
    {
    }

    internal static std.CharAllocator* CharAllocatorCopy(std.CharAllocator* __this, std.CharAllocator* _Al)
    {
        return __this;
    }

    internal static void* TagScalarDelete(
        Tag* __this,
        uint __exflag)
    {
        // Follows the __exflag rule of ConnectionScalarDelete: always destroy, and free only when
        // bit 0 is set.
        TagDestruct(__this);
        if ((__exflag & 1u) != 0u)
            delete(__this, (ulong)sizeof(Tag));
        return __this;
    }

    internal static void* NodeScalarDelete(
        Node* __this,
        uint __exflag)
    {
        // Same rule as TagScalarDelete, applied to a Node.
        NodeDestruct(__this);
        if ((__exflag & 1u) != 0u)
            delete(__this, (ulong)sizeof(Node));
        return __this;
    }

    internal static std.NodePtrAllocator* NodePtrAllocatorFrom(std.fr* __this)
    {
        return (std.NodePtrAllocator*)__this;
    }

    internal static std.NodePtrAllocator* NodePtrVectorGetAllocatorConst(std.NodePtrVector* t)
    {
        return (std.NodePtrAllocator*)t;
    }

    internal static void NodePtrVectorMoveRange(std.NodePtrVector* __this, std.NodePtr* _First, std.NodePtr* _Last, std.NodePtr* _Dest)
    {
        // Moves into uninitialized storage at _Dest through the allocator view of the vector, so
        // the move leaves null pointers behind in the source slots.
        NodePtrUninitializedMove(_First, _Last, _Dest, (std.NodePtrAllocator*)(__this));
    }

    internal static ulong NodePtrAllocatorMaxSize(std.NodePtrAllocator* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.NodePtr* NodePtrAllocate(std.NodePtrAllocator* t, ulong _Count)
    {
        // The count is capped before multiplying so _Count * 8 cannot wrap.
        if (_Count > 2305843009213693951ul)
            ThrowBadArrayNewLength();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        // For example, 600 pointers need 4800 bytes and go to AllocateLarge, 10 pointers need 80
        // bytes and go to malloc, and 0 gives null.
        if (_Bytes >= 4096ul)
        {
            _Ptr = AllocateLarge(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (std.NodePtr*)(_Ptr);
    }

    internal static ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        ulong* t;
        // On a tie the left pointer is returned.
        if (*_Left >= *_Right)
            t = _Left;
        else
            t = _Right;

        return t;
    }

    internal static std.TagPtrAllocator* TagPtrAllocatorFrom(std.ft* t)
    {
        return (std.TagPtrAllocator*)t;
    }

    internal static std.TagPtrAllocator* TagPtrVectorGetAllocatorConst(std.TagPtrVector* t)
    {
        return (std.TagPtrAllocator*)t;
    }

    internal static void TagPtrVectorMoveRange(std.TagPtrVector* __this, std.TagPtr* _First, std.TagPtr* _Last, std.TagPtr* _Dest)
    {
        // Same move-into-uninitialized-storage step as NodePtrVectorMoveRange, for tag slots.
        TagPtrUninitializedMove(_First, _Last, _Dest, (std.TagPtrAllocator*)(__this));
    }

    internal static ulong TagPtrAllocatorMaxSize(std.TagPtrAllocator* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    /// <summary>
    /// Same cap and size thresholds as NodePtrAllocate.
    /// </summary>
    internal static std.TagPtr* TagPtrAllocate(std.TagPtrAllocator* t, ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ThrowBadArrayNewLength();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = AllocateLarge(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (std.TagPtr*)(_Ptr);
    }

    internal static std.TagRawAllocator* TagRawAllocatorFrom(std.fv* t)
    {
        return (std.TagRawAllocator*)t;
    }

    internal static std.TagRawAllocator* TagRawVectorGetAllocatorConst(std.TagRawVector* t)
    {
        return (std.TagRawAllocator*)t;
    }

    internal static void TagRawVectorDestroyElements(std.TagRawVector* __this, Tag** _First, Tag** _Last)
    {
    }

    internal static void TagRawVectorMoveRange(std.TagRawVector* __this, Tag** _First, Tag** _Last, Tag** _Dest)
    {
        // Raw tag pointers are copied into uninitialized storage. Since they don't own their tags,
        // nothing is released in the source.
        TagRawUninitializedMove(_First, _Last, _Dest, (std.TagRawAllocator*)(__this));
    }

    internal static ulong TagRawAllocatorMaxSize(std.TagRawAllocator* t)
    {
        return 2305843009213693951ul;
    }

    /// <summary>
    /// Same cap and thresholds as NodePtrAllocate, for raw Tag* arrays.
    /// </summary>
    internal static Tag** TagRawAllocate(std.TagRawAllocator* t, ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ThrowBadArrayNewLength();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = AllocateLarge(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (Tag**)(_Ptr);
    }

    internal static std.ItemAllocator* ItemVectorGetAllocator(std.ItemVector* t)
    {
        return (std.ItemAllocator*)t;
    }

    internal static std.CharAllocator* StringValGetAllocator(std.er* t)
    {
        return (std.CharAllocator*)t;
    }

    internal static std.CharAllocator* StringValGetAllocatorConst(std.er* t)
    {
        return (std.CharAllocator*)t;
    }

    internal static void StringCopyAllocatorNoOp(std.basic_string* __this, std.basic_string* _Right)
    {
    }

    /// <summary>
    /// Reports long.MaxValue, while CharAllocatorMaxSize reports ulong.MaxValue.
    /// </summary>
    internal static ulong StringMaxSize(
        std.basic_string* t)
    {
        return long.MaxValue;
    }

    /// <summary>
    /// _Count is used directly as the byte count, with one byte per char. There is no cap check
    /// here, unlike the pointer and item allocators, and the 4096-byte threshold still applies.
    /// </summary>
    internal static sbyte* CharAllocate(
        std.CharAllocator* anonymous_0,
        ulong _Count)
    {
        void* _Ptr;
        if (_Count >= 4096ul)
        {
            _Ptr = AllocateLarge(_Count);
        }
        else if (_Count != 0ul)
        {
            _Ptr = @new(_Count);
        }
        else
        {
            _Ptr = null;
        }

        return (sbyte*)(_Ptr);
    }

    internal static void CharAssign(
        sbyte* _Left,
        sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Copies _Count bytes, allowing overlapping ranges, and returns the destination.
    /// </summary>
    internal static sbyte* CharMove(
        sbyte* _First1,
        sbyte* _First2,
        ulong _Count)
    {
        memmove(_First1, _First2, _Count);
        return _First1;
    }

    internal static std.NodePtrAllocator* NodePtrAllocatorFromConst(std.fr* t)
    {
        return (std.NodePtrAllocator*)t;
    }

    /// <summary>
    /// The tag argument is ignored, and the work is the same as NodePtrVectorMoveRange.
    /// </summary>
    internal static void NodePtrVectorMoveRangeTagged(std.NodePtrVector* __this, std.NodePtr* _First, std.NodePtr* _Last, std.NodePtr* _Dest, std.bq __unnamed003)
    {
        NodePtrUninitializedMove(_First, _Last, _Dest, (std.NodePtrAllocator*)(__this));
    }

    internal static std.TagPtrAllocator* TagPtrAllocatorFromConst(std.ft* t)
    {
        return (std.TagPtrAllocator*)t;
    }

    internal static void TagPtrVectorMoveRangeTagged(std.TagPtrVector* __this, std.TagPtr* _First, std.TagPtr* _Last, std.TagPtr* _Dest, std.bq __unnamed003)
    {
        TagPtrUninitializedMove(_First, _Last, _Dest, (std.TagPtrAllocator*)(__this));
    }

    internal static std.TagRawAllocator* TagRawAllocatorFromConst(std.fv* t)
    {
        return (std.TagRawAllocator*)t;
    }

    internal static void TagRawVectorMoveRangeTagged(std.TagRawVector* __this, Tag** _First, Tag** _Last, Tag** _Dest, std.bq __unnamed003)
    {
        TagRawUninitializedMove(_First, _Last, _Dest, (std.TagRawAllocator*)(__this));
    }

    internal static std.ItemAllocator* ItemAllocatorFrom(std.gc* t)
    {
        return (std.ItemAllocator*)t;
    }

    internal static ulong CharAllocatorMaxSize(std.CharAllocator* anonymous_0)
    {
        return ulong.MaxValue;
    }

    internal static void DestroyCharPtrRange(
        sbyte** _First,
        sbyte** _Last)
    {
    }

    internal static byte* UnwrapBytePointer(
        byte** _It)
    {
        return *_It;
    }

    /// <summary>
    /// Takes _Right's array pointer and clears _Right. Whatever __this held is overwritten without
    /// being released, so it should be empty beforehand.
    /// </summary>
    internal static std.VectorArray* VectorArrayMoveAssign(
        std.VectorArray* __this,
        std.VectorArray* _Right)
    {
        var _Val = *(std.VectorPtr**)_Right;
        *(std.VectorPtr**)_Right = null;
        *(std.VectorPtr**)__this = _Val;
        return __this;
    }

    internal static std.VectorPtr* VectorPtrMoveAssign(
        std.VectorPtr* __this,
        std.VectorPtr* _Right)
    {
        // Without the self check, nulling _Right would also null __this, and the reset would then
        // store null.
        if (__this != _Right)
        {
            Vector* _Ptr = *(Vector**)_Right;
            *(Vector**)_Right = null;
            // VectorPtrReset stores the new pointer and frees the one __this previously owned.
            VectorPtrReset(__this, _Ptr);
        }
        return __this;
    }

    /// <summary>
    /// Adopts a raw pointer, making the NodePtr its owner.
    /// </summary>
    internal static std.NodePtr* NodePtrInit(
        std.NodePtr* __this,
        Node* _Ptr)
    {
        *(Node**)__this = _Ptr;
        return __this;
    }

    internal static std.TagPtr* TagPtrInit(
        std.TagPtr* __this,
        Tag* _Ptr)
    {
        *(Tag**)__this = _Ptr;
        return __this;
    }

    internal static std.VectorPtr* VectorPtrInit(
        std.VectorPtr* t,
        std.VectorPtr* _Right)
    {
        // Move-constructs: the vector pointer is taken from _Right, which is left null.
        Vector* _Ptr = *(Vector**)_Right;
        *(Vector**)_Right = null;
        *(Vector**)t = _Ptr;
        return t;
    }

    internal static std.MatrixPtr* MatrixPtrInit(
        std.MatrixPtr* t,
        std.MatrixPtr* _Right)
    {
        // Same move-construct pattern as the VectorPtr overload, for Matrix.
        Matrix* _Ptr = *(Matrix**)_Right;
        *(Matrix**)_Right = null;
        *(Matrix**)t = _Ptr;
        return t;
    }

    internal static std.NodePtr* NodePtrForward(std.NodePtr* _Arg)
    {
        return _Arg;
    }

    internal static std.NodePtr* NodePtrAddressOf(std.NodePtr* _Arg)
    {
        return _Arg;
    }

    internal static std.NodePtr* NodePtrUnfancy(std.NodePtr* _Ptr)
    {
        return _Ptr;
    }

    internal static void NodePtrMoveConstructAt(std.NodePtrAllocator* __unnamed000, std.NodePtr* _Ptr, std.NodePtr* t)
    {
        // Takes the node from t and nulls t, so a later destroy on the source frees nothing.
        Node* node = *(Node**)t;
        *(Node**)t = null;
        *(Node**)_Ptr = node;
    }

    internal static std.TagPtr* TagPtrForward(std.TagPtr* _Arg)
    {
        return _Arg;
    }

    internal static std.TagPtr* TagPtrAddressOf(std.TagPtr* _Arg)
    {
        return _Arg;
    }

    internal static std.TagPtr* TagPtrUnfancy(std.TagPtr* _Ptr)
    {
        return _Ptr;
    }

    internal static void TagPtrMoveConstructAt(std.TagPtrAllocator* __unnamed000, std.TagPtr* _Ptr, std.TagPtr* t)
    {
        Tag* tag = *(Tag**)t;
        *(Tag**)t = null;
        *(Tag**)_Ptr = tag;
    }

    internal static Tag** TagRawForwardArg(Tag** _Arg)
    {
        return _Arg;
    }

    internal static Tag** TagRawAddressOf(Tag** _Arg)
    {
        return _Arg;
    }

    internal static Tag** TagRawUnfancy(Tag** _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Copies the raw pointer and leaves the source unchanged, since raw tag entries own nothing.
    /// </summary>
    internal static void TagRawConstructAt(std.TagRawAllocator* __unnamed000, Tag** _Ptr, Tag** t)
    {
        *_Ptr = *t;
    }

    internal static Vector* ExchangeVector(Vector** _Val, void** _New_val)
    {
        // Stores the new value and returns the old one, and the caller becomes responsible for the
        // returned vector.
        var _Result = *_Val;
        *_Val = (Vector*)*_New_val;
        return _Result;
    }

    internal static void VectorArrayDelete(std.fj* t, std.VectorPtr* _Ptr)
    {
        // A null array is skipped. A non-null one goes to VectorPtrArrayDelete with 3u, the same
        // flag VectorArrayDestroy uses.
        if (_Ptr != null)
            VectorPtrArrayDelete(_Ptr, 3u);
    }

    internal static std.basic_string* StringForward(std.basic_string* _Arg)
    {
        return _Arg;
    }

    internal static ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        ulong* t;
        // On a tie the left pointer is returned, matching MaxOf.
        if (*_Right >= *_Left)
            t = _Left;
        else
            t = _Right;

        return t;
    }

    internal static ulong PassLength(ulong _Len)
    {
        return _Len;
    }

    internal static std.basic_string* StringMove(std.basic_string* _Val)
    {
        return _Val;
    }

    internal static std.CharAllocator* CharAllocatorForward(std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    internal static void DestroyCharPtr(sbyte** _Obj)
    {
    }

    internal static void ConstructCharPtr(sbyte** _Obj, sbyte** t)
    {
        *_Obj = *t;
    }

    internal static sbyte* CharPtrUnfancy(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal static void ConstructCharPtrAt(sbyte** _Obj, sbyte** t)
    {
        *_Obj = *t;
    }

    internal static void SwapAllocatorsNoOp(std.CharAllocator* _Left, std.CharAllocator* _Right)
    {
    }

    /// <summary>
    /// Checks the count before multiplying, so 5 gives 40 bytes and anything above 2^61 − 1 goes to
    /// ThrowBadArrayNewLength.
    /// </summary>
    internal static ulong PointerArrayBytes(ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ThrowBadArrayNewLength();
        return _Count * 8ul;
    }

    internal static void* AllocateBytes(ulong _Bytes)
    {
        // 4096 bytes goes to AllocateLarge, 4095 goes to malloc, and 0 returns null without
        // allocating.
        if (_Bytes >= 4096ul)
            return AllocateLarge(_Bytes);
        if (_Bytes != 0ul)
            return @new(_Bytes);
        return null;
    }

    internal static void DestroyTagRawRange(Tag** _First, Tag** _Last, std.TagRawAllocator* _Al)
    {
    }

    internal static std.ev* StringBxForward(std.ev* _Val)
    {
        return _Val;
    }

    internal static std.ev* StringBxAddressOf(std.ev* _Val)
    {
        return _Val;
    }

    internal static ulong PassCount(ulong _Count)
    {
        return _Count;
    }

    internal static std.NodePtr* UnwrapNodePtrIterator(std.NodePtr** _It)
    {
        return *_It;
    }

    internal static std.TagPtr* UnwrapTagPtrIterator(std.TagPtr** _It)
    {
        return *_It;
    }

    internal static Tag** UnwrapTagRawIterator(Tag*** _It)
    {
        return *_It;
    }

    internal static void ReleaseTemporary(std.gj* t)
    {
    }

    /// <summary>
    /// Tidies the vector it points to, if any, but does not free the ItemVector object itself.
    /// </summary>
    internal static void ItemVectorTidyGuard(std.gm* t)
    {
        var ptr = *(std.ItemVector**)t;
        if (ptr != null)
            ItemVectorTidy(ptr);
    }

    /// <summary>
    /// Transfers ownership of the matrix to the caller and leaves the slot null.
    /// </summary>
    internal static Matrix* MatrixPtrRelease(std.MatrixPtr* t)
    {
        var result = *(Matrix**)t;
        *(Matrix**)t = null;
        return result;
    }

    internal static std.ey* MatrixPtrGetDeleter(std.MatrixPtr* t)
    {
        return (std.ey*)t;
    }

    internal static std.NodePtr* NodePtrVectorUninitializedMove(std.NodePtrVector* t, std.NodePtr* _First, std.NodePtr* _Last, std.NodePtr* _Dest)
    {
        return NodePtrUninitializedMove(_First, _Last, _Dest, (std.NodePtrAllocator*)t);
    }

    internal static std.NodePtrAllocator* NodePtrAllocatorIdentity(std.NodePtrAllocator* t)
    {
        return t;
    }

    internal static std.TagPtr* TagPtrVectorUninitializedMove(std.TagPtrVector* t, std.TagPtr* _First, std.TagPtr* _Last, std.TagPtr* _Dest)
    {
        return TagPtrUninitializedMove(_First, _Last, _Dest, (std.TagPtrAllocator*)t);
    }

    internal static std.TagPtrAllocator* TagPtrAllocatorIdentity(std.TagPtrAllocator* t)
    {
        return t;
    }

    internal static Tag** TagRawVectorUninitializedMove(std.TagRawVector* t, Tag** _First, Tag** _Last, Tag** _Dest)
    {
        return TagRawUninitializedMove(_First, _Last, _Dest, (std.TagRawAllocator*)t);
    }

    internal static std.TagRawAllocator* TagRawAllocatorIdentity(std.TagRawAllocator* t)
    {
        return t;
    }

    /// <summary>
    /// The new pointer is stored before the old vector is torn down, so the slot never holds a
    /// freed address. Passing the pointer already held would free it while it is still stored.
    /// </summary>
    internal static void VectorPtrReset(std.VectorPtr* t, Vector* _Ptr)
    {
        Vector* old = *(Vector**)t;
        *(Vector**)t = _Ptr;
        if (old != null)
        {
            ItemVectorTidy((std.ItemVector*)old);
            delete(old, (ulong)sizeof(Vector));
        }
    }

    internal static std.fh* VectorPtrGetDeleter(std.VectorPtr* t)
    {
        return (std.fh*)t;
    }

    internal static std.VectorPtr* VectorArrayRelease(std.VectorArray* t)
    {
        var result = *(std.VectorPtr**)t;
        *(std.VectorPtr**)t = null;
        return result;
    }

    internal static std.fj* VectorArrayGetDeleter(std.VectorArray* t)
    {
        return (std.fj*)t;
    }

    internal static void ItemVectorReserve(std.ItemVector* t, ulong _Newcapacity)
    {
        // The cap is checked before any reallocation, so an oversized request fails in
        // ThrowVectorTooLong without touching the existing storage.
        if (_Newcapacity > 384307168202282325ul)
            ThrowVectorTooLong();
        ItemVectorReallocate(t, _Newcapacity);
    }

    internal static Item* ItemVectorValueInit(std.ItemVector* t, Item* _Dest, ulong _Count, std._Value_init_tag __unnamed002)
    {
        // Value-initializes _Count items starting at _Dest through the vector's allocator view.
        return ItemUninitializedValueConstruct(_Dest, _Count, (std.ItemAllocator*)t);
    }

    internal static ulong ItemVectorMaxSize(std.ItemVector* t)
    {
        // This cap is the same value used by ItemAllocatorMaxSize, ItemAllocate and
        // ItemArrayBytes.
        return 384307168202282325ul;
    }

    /// <summary>
    /// Nulls the first word so the buffer starts out without a heap pointer.
    /// </summary>
    internal static std.ev._Bxty* StringBxtyConstruct(std.ev._Bxty* t)
    {
        *(void**)t = null;
        return t;
    }

    internal static std.ItemAllocator* ItemVectorGetAllocatorConst(std.ItemVector* t)
    {
        return (std.ItemAllocator*)t;
    }

    internal static ulong ItemAllocatorMaxSize(std.ItemAllocator* anonymous_0)
    {
        return 384307168202282325ul;
    }

    internal static Item* ItemAllocate(std.ItemAllocator* t, ulong _Count)
    {
        // Counts above the item cap throw before _Count * sizeof(Item) is computed.
        if (_Count > 384307168202282325ul)
            ThrowBadArrayNewLength();
        ulong _Bytes = _Count * (ulong)sizeof(Item);
        void* _Ptr;
        // The byte total uses the same thresholds as AllocateBytes: 4096 or more goes to
        // AllocateLarge, other nonzero sizes to malloc, and 0 to null.
        if (_Bytes >= 4096ul)
        {
            _Ptr = AllocateLarge(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (Item*)(_Ptr);
    }

    internal static std.ItemAllocator* ItemAllocatorFromConst(std.gc* t)
    {
        return (std.ItemAllocator*)t;
    }

    /// <summary>
    /// This overload moves ownership from _Right, whereas the earlier NodePtrInit adopts a raw
    /// Node*.
    /// </summary>
    internal static std.NodePtr* NodePtrInit(
        std.NodePtr* __this,
        std.NodePtr* _Right)
    {
        Node* _Ptr = *(Node**)_Right;
        *(Node**)_Right = null;
        *(Node**)__this = _Ptr;
        return __this;
    }

    /// <summary>
    /// Moves the tag pointer out of _Right and leaves _Right null.
    /// </summary>
    internal static std.TagPtr* TagPtrInit(
        std.TagPtr* __this,
        std.TagPtr* _Right)
    {
        Tag* _Ptr = *(Tag**)_Right;
        *(Tag**)_Right = null;
        *(Tag**)__this = _Ptr;
        return __this;
    }

    internal static sbyte* UnwrapCharIterator(sbyte** _It)
    {
        return *_It;
    }

    internal static void VerifyByteRange(byte** _First, byte** _Last)
    {
    }

    /// <summary>
    /// Creates an empty owner slot.
    /// </summary>
    internal static std.VectorPtr* VectorPtrInit(
        std.VectorPtr* t)
    {
        *(Vector**)t = null;
        return t;
    }

    /// <summary>
    /// Adopts an existing array pointer without copying it.
    /// </summary>
    internal static std.VectorArray* VectorArrayInit(
        std.VectorArray* __this,
        std.VectorPtr* _Ptr)
    {
        *(std.VectorPtr**)__this = _Ptr;
        return __this;
    }

    internal static std.fj* VectorArrayDeleterForward(
        std.fj* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Stores the array pointer from *_Vals and ignores the deleter argument.
    /// </summary>
    internal static std.fi* VectorArrayPairConstruct(
        std.fi* t,
        std._One_then_variadic_args_t __unnamed000,
        std.fj* _Val1,
        std.VectorPtr** _Vals)
    {
        *(std.VectorPtr**)t = *_Vals;
        return t;
    }

    internal static ulong* ForwardULongPtr(
        ulong* _Arg)
    {
        return _Arg;
    }

    internal static std.VectorPtr* VectorPtrInit(
        std.VectorPtr* t,
        Vector* _Ptr)
    {
        *(Vector**)t = _Ptr;
        return t;
    }

    internal static std.VectorPtr* VectorPtrRefForward(
        std.VectorPtr* _Val)
    {
        return _Val;
    }

    internal static std.fh* VectorDeleterForward(
        std.fh* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Stores *_Vals into the first word. The pair constructors below do the same, whatever deleter
    /// they are given.
    /// </summary>
    internal static std.fb* NodePairConstruct(
        std.fb* t,
        std._Zero_then_variadic_args_t __unnamed000,
        Node** _Vals)
    {
        *(Node**)t = *_Vals;
        return t;
    }

    internal static std.ez* TagPairConstruct(
        std.ez* t,
        std._Zero_then_variadic_args_t __unnamed000,
        Tag** _Vals)
    {
        *(Tag**)t = *_Vals;
        return t;
    }

    internal static int* ForwardIntPtr(
        int* _Arg)
    {
        return _Arg;
    }

    internal static std.fg* VectorPairConstruct(
        std.fg* t,
        std._One_then_variadic_args_t __unnamed000,
        std.fh* _Val1,
        Vector** _Vals)
    {
        *(Vector**)t = *_Vals;
        return t;
    }

    internal static ulong* ForwardULongPtrAlt(
        ulong* _Arg)
    {
        return _Arg;
    }

    internal static std.MatrixPtr* MatrixPtrInit(
        std.MatrixPtr* __this,
        Matrix* _Ptr)
    {
        *(Matrix**)__this = _Ptr;
        return __this;
    }

    internal static std.ey* MatrixDeleterForward(
        std.ey* _Arg)
    {
        return _Arg;
    }

    internal static std.ex* MatrixPairConstruct(
        std.ex* t,
        std._One_then_variadic_args_t __unnamed000,
        std.ey* _Val1,
        Matrix** _Vals)
    {
        *(Matrix**)t = *_Vals;
        return t;
    }

    internal static int* ForwardIntPtrAlt(
        int* _Arg)
    {
        return _Arg;
    }

    internal static void* NodePtrVoidify(
        std.NodePtr* _It)
    {
        return _It;
    }

    internal static void* TagPtrVoidify(
        std.TagPtr* _It)
    {
        return _It;
    }

    internal static void* TagRawVoidify(
        Tag** _It)
    {
        return _It;
    }

    internal static std.ItemAllocator* ItemAllocatorForward(
        std.ItemAllocator* _Arg)
    {
        return _Arg;
    }

    internal static std.CharAllocator* CharAllocatorAddressOf(
        std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Destroys the node owned by the slot, without freeing the slot's own memory.
    /// </summary>
    internal static void NodePtrAllocatorDestroy(
        std.NodePtrAllocator* __unnamed000,
        std.NodePtr* _Ptr)
    {
        NodePtrDestroy(_Ptr);
    }

    internal static sbyte** CharPtrForward(
        sbyte** _Val)
    {
        return _Val;
    }

    internal static void* CharPtrVoidify(
        sbyte** _It)
    {
        return _It;
    }

    internal static sbyte** CharPtrAddressOf(
        sbyte** _Arg)
    {
        return _Arg;
    }

    internal static sbyte** CharPtrMove(
        sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same as NodePtrAllocatorDestroy, for tag slots.
    /// </summary>
    internal static void TagPtrAllocatorDestroy(
        std.TagPtrAllocator* __unnamed000,
        std.TagPtr* _Ptr)
    {
        TagPtrDestroy(_Ptr);
    }

    internal static Item* ItemPtrUnfancy(
        Item* _Ptr)
    {
        return _Ptr;
    }

    internal static Tag** UnwrapTagRawPointer(
        Tag*** _Val)
    {
        return *_Val;
    }

    /// <summary>
    /// Returns the old matrix pointer after storing the new one. The Vector, VectorPtr array, Tag
    /// and Node variants work the same way.
    /// </summary>
    internal static Matrix* ExchangeMatrix(
        Matrix** _Val,
        void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (Matrix*)*_New_val;
        return _Result;
    }

    internal static Vector* ExchangeVectorPtr(
        Vector** _Val,
        Vector** _New_val)
    {
        var _Result = *_Val;
        *_Val = *_New_val;
        return _Result;
    }

    internal static std.VectorPtr* ExchangeVectorArray(
        std.VectorPtr** _Val,
        void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (std.VectorPtr*)*_New_val;
        return _Result;
    }

    /// <summary>
    /// Reporting every pair of char allocators as equal lets string moves take the contents
    /// directly instead of copying.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CharAllocatorsEqual(
        std.CharAllocator* _Lhs,
        std.CharAllocator* _Rhs)
    {
        return true;
    }

    internal static ulong ItemArrayBytes(ulong _Count)
    {
        // Shares the item cap with ItemAllocate and returns _Count * sizeof(Item).
        if (_Count > 384307168202282325ul)
            ThrowBadArrayNewLength();
        return _Count * (ulong)sizeof(Item);
    }

    /// <summary>
    /// Destroys the owned node, then frees the slot only when bit 0 of __exflag is set.
    /// </summary>
    internal static void* NodePtrScalarDelete(
        std.NodePtr* t,
        uint __exflag)
    {
        NodePtrDestroy(t);
        if ((__exflag & 1u) != 0)
            delete(t, (ulong)sizeof(std.NodePtr));
        return t;
    }

    /// <summary>
    /// Same flag rule as NodePtrScalarDelete, for a tag slot.
    /// </summary>
    internal static void* TagPtrScalarDelete(
        std.TagPtr* t,
        uint __exflag)
    {
        TagPtrDestroy(t);
        if ((__exflag & 1u) != 0)
            delete(t, (ulong)sizeof(std.TagPtr));
        return t;
    }

    /// <summary>
    /// Transfers ownership of the tag to the caller and leaves the slot null.
    /// </summary>
    internal static Tag* TagPtrRelease(
        std.TagPtr* t)
    {
        var result = *(Tag**)t;
        *(Tag**)t = null;
        return result;
    }

    internal static std.fa* TagPtrGetDeleter(
        std.TagPtr* t)
    {
        return (std.fa*)(t);
    }

    /// <summary>
    /// Transfers ownership of the node to the caller and leaves the slot null.
    /// </summary>
    internal static Node* NodePtrRelease(
        std.NodePtr* t)
    {
        var result = *(Node**)t;
        *(Node**)t = null;
        return result;
    }

    internal static std.fc* NodePtrGetDeleter(
        std.NodePtr* t)
    {
        return (std.fc*)t;
    }

    internal static std.fc* NodeDeleterForward(
        std.fc* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Ignores the deleter and stores only the node pointer.
    /// </summary>
    internal static std.fb* NodePairConstructWithDeleter(
        std.fb* t,
        std._One_then_variadic_args_t __unnamed000,
        std.fc* _Val1,
        Node** _Vals)
    {
        *(Node**)t = *_Vals;
        return t;
    }

    internal static std.fa* TagDeleterForward(
        std.fa* _Arg)
    {
        return _Arg;
    }

    internal static std.ez* TagPairConstructWithDeleter(
        std.ez* t,
        std._One_then_variadic_args_t __unnamed000,
        std.fa* _Val1,
        Tag** _Vals)
    {
        *(Tag**)t = *_Vals;
        return t;
    }

    internal static std.CharAllocator* CharAllocatorMove(
        std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Starts the pair with a null vector pointer.
    /// </summary>
    internal static std.fg* VectorPairConstructEmpty(
        std.fg* t,
        std._Zero_then_variadic_args_t __unnamed000)
    {
        *(void**)t = null;
        return t;
    }

    internal static std.fi* VectorArrayPairConstructDefault(
        std.fi* t,
        std._Zero_then_variadic_args_t __unnamed000,
        std.VectorPtr** _Vals)
    {
        *(std.VectorPtr**)t = *_Vals;
        return t;
    }

    internal static std.VectorPtr** VectorArrayPtrForward(
        std.VectorPtr** _Arg)
    {
        return _Arg;
    }

    internal static std.fg* VectorPairConstructDefault(
        std.fg* t,
        std._Zero_then_variadic_args_t __unnamed000,
        Vector** _Vals)
    {
        *(Vector**)t = *_Vals;
        return t;
    }

    internal static Node** NodeRawForward(
        Node** _Arg)
    {
        return _Arg;
    }

    internal static Tag** TagRawForward(
        Tag** _Arg)
    {
        return _Arg;
    }

    internal static Vector** VectorRawForward(
        Vector** _Arg)
    {
        return _Arg;
    }

    internal static std.ex* MatrixPairConstructDefault(
        std.ex* t,
        std._Zero_then_variadic_args_t __unnamed000,
        Matrix** _Vals)
    {
        *(Matrix**)t = *_Vals;
        return t;
    }

    internal static Matrix** MatrixRawForward(
        Matrix** _Arg)
    {
        return _Arg;
    }

    internal static std.CharAllocator* CharAllocatorConstRef(
        std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    internal static Tag* ExchangeTag(
        Tag** _Val,
        void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (Tag*)*_New_val;
        return _Result;
    }

    internal static Node* ExchangeNode(
        Node** _Val,
        void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (Node*)*_New_val;
        return _Result;
    }

    /// <summary>
    /// Tidies the string it points to, if any, but does not free the basic_string object.
    /// </summary>
    internal static void StringHolderDestroy(
        std.hd* __this)
    {
        var __ptr = *(std.basic_string**)__this;
        if (__ptr != null)
            StringTidy(__ptr);
    }

    internal static Node** NodeRawMove(
        Node** _Arg)
    {
        return _Arg;
    }

    internal static Tag** TagRawMove(
        Tag** _Arg)
    {
        return _Arg;
    }

    internal static std.VectorPtr** VectorArrayPtrMove(
        std.VectorPtr** _Arg)
    {
        return _Arg;
    }

    internal static Vector** VectorRawMove(
        Vector** _Arg)
    {
        return _Arg;
    }

    internal static Matrix** MatrixRawMove(
        Matrix** _Arg)
    {
        return _Arg;
    }

    internal static void* ItemVoidify(
        Item* _It)
    {
        return _It;
    }

    /// <summary>
    /// Tagged placement form that returns _Where unchanged and allocates nothing.
    /// </summary>
    internal static void* @new(
        ulong __formal,
        void* _Where,
        CrtImplementationDetails.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Wraps both the exception that caused the load failure and the one raised during cleanup, and
    /// always throws.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// The handler is registered with ModuleUninitializer. InitializeUninitializer uses this to
    /// hook OnDomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    #endregion
}
#endregion
#region CRT Methods

unsafe partial class SimApiModule
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Native startup reasons 0 and 1 report false, and every other value reports true.
        switch (__scrt_native_dllmain_reason)
        {
            case 0:
            case 1:
                return false;
        }

        return true;
    }

    [SecuritySafeCritical]
    internal static int KeepAliveCallback(void* cookie)
    {
        // Returns 0 after GC.KeepAlive on a boxed int.MaxValue, and does nothing with cookie.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsShutdownInProgress()
    {
        // True when beq() holds and aji is false, or when ber() holds, ajo is false and the native
        // startup state is 0.
        return (beq() && !aji) ||
            (ber() && !ajo && (int)__scrt_current_native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReadStartupFlag()
    {
        return s_startupFlag;
    }

    /// <summary>
    /// ResetInitialized and the Reset methods after it each return one flag to its starting value,
    /// so the matching initialization step can run again.
    /// </summary>
    internal static void ResetInitialized()
    {
        s_initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        s_uninitialized = 0;
    }

    internal static void ResetDefaultDomainInitialized()
    {
        s_isDefaultDomainInitialized = false;
    }

    internal static void ResetInitializedNative()
    {
        s_initializedNative = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedVtables()
    {
        s_initializedVtables = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedPerAppDomain()
    {
        s_initializedPerAppDomain = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetInitializedPerProcess()
    {
        s_initializedPerProcess = CrtImplementationDetails.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static void InitializeDefaultAppDomain(
        CrtImplementationDetails.LanguageSupport* t)
    {
        // The message is stored before the core step runs, so if that step throws,
        // GetLoadErrorMessage returns this text.
        SetLoadErrorMessage((StringRoot*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomainCore();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void InitializeUninitializer(
        CrtImplementationDetails.LanguageSupport* t)
    {
        // Sets its own failure message first, then hooks OnDomainUnload for module unload events.
        SetLoadErrorMessage((StringRoot*)t, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static int UninitializeDefaultDomain(void* cookie)
    {
        // Runs the exit callback and clears aji. Native CRT teardown with _cexit happens only when
        // ajl is set, and that path also resets the startup state and ajl. Returns 0 in every
        // case.
        _exit_callback();
        aji = false;
        if (ajl)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            ajl = false;
        }
        ajo = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // Runs only after initialization, and Interlocked.Exchange lets just the first caller
        // through even when several unload events race.
        if (s_initialized != 0 && Interlocked.Exchange(ref s_uninitialized, 1) == 0)
        {
            // The domain count is decremented before the exit callbacks run. The result is kept so
            // OnLastDomainUnload runs only for the final domain.
            bool lastDomain = Interlocked.Decrement(ref s_domainCount) == 0;
            RunAppExitCallbacks();
            if (lastDomain)
                OnLastDomainUnload();
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void CleanupFailedLoad(
        CrtImplementationDetails.LanguageSupport* t,
        Exception innerException)
    {
        // Undoes the domain count taken by LanguageSupportInitialize, using the same last-domain
        // logic as OnDomainUnload.
        try
        {
            bool lastDomain = Interlocked.Decrement(ref s_domainCount) == 0;
            RunAppExitCallbacks();
            if (lastDomain)
                OnLastDomainUnload();
        }
        catch (Exception nestedException)
        {
            // If cleanup itself throws, both exceptions are reported together through
            // ThrowNestedModuleLoadException.
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    [SecurityCritical]
    internal static CrtImplementationDetails.LanguageSupport* LanguageSupportConstruct(
        CrtImplementationDetails.LanguageSupport* t)
    {
        // Allocates the GCHandle that later holds the load-error message. LanguageSupportDestruct
        // frees it.
        AllocLoadErrorHandle((StringRoot*)t);
        return t;
    }

    [SecurityCritical]
    internal static void LanguageSupportDestruct(
        CrtImplementationDetails.LanguageSupport* t)
    {
        FreeLoadErrorHandle((StringRoot*)t);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void LanguageSupportInitialize(
        CrtImplementationDetails.LanguageSupport* t)
    {
        // domainCounted records whether the increment happened, so a failure path only undoes a
        // count that was actually taken.
        bool domainCounted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetLoadErrorMessage((StringRoot*)t, "The C++ module failed to load.\n");
            // Placing the increment in the finally of an empty try inside a constrained region
            // means it completes without being interrupted by a thread abort.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref s_domainCount);
                domainCounted = true;
            }

            // Any exception from the core step, or from the steps it calls, is handled by the
            // catch below.
            LanguageSupportInitializeCore(t);
        }
        catch (Exception exception)
        {
            // The domain count is cleaned up first. Then a ModuleLoadException is thrown carrying
            // whichever message the failing step last stored.
            if (domainCounted)
                CleanupFailedLoad(t, exception);
            ThrowModuleLoadException(GetLoadErrorMessage((StringRoot*)t), exception);
        }
    }

    [SecuritySafeCritical]
    internal static string GetLoadErrorMessage(
        StringRoot* t)
    {
        // Reads the message from the GCHandle in the first word. It is null until
        // SetLoadErrorMessage is called.
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        return (string)(gchandle.Target);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static StringRoot* SetLoadErrorMessage(
        StringRoot* t,
        string message)
    {
        // Replaces the target of the existing handle instead of allocating a new one, so each step
        // only overwrites the message.
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        gchandle.Target = message;
        return t;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeLoadErrorHandle(
        StringRoot* t)
    {
        // Frees the handle and zeroes the slot.
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        gchandle.Free();
        *(void**)t = null;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static StringRoot* AllocLoadErrorHandle(
        StringRoot* t)
    {
        // Allocates a handle with a null target, which SetLoadErrorMessage fills in later.
        object _Object = null;
        var hGCHandle = GCHandle.Alloc(_Object);
        var handle = (IntPtr)hGCHandle;
        *(void**)t = handle.ToPointer();
        return t;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
        // Widens the int count to ulong and calls the ulong overload.
        __ehvec_dtor(ptr, size, (ulong)count, destructor);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void __ehvec_ctor(void* ptr, ulong size, int count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
    {
        // Widens the int count to ulong and calls the ulong overload.
        __ehvec_ctor(ptr, size, (ulong)count, constructor, destructor);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static ValueType GetLockHandle()
    {
        // Returns the lock's GCHandle boxed as a ValueType, or null when no handle has been
        // stored.
        if (s_lockHandle != null)
        {
            var hGCHandle = new IntPtr(s_lockHandle);
            return (ValueType)GCHandle.FromIntPtr(hGCHandle);
        }

        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void SetLockObject(object obj)
    {
        // Clears the stored handle before AllocLockHandle stores a new one for obj.
        s_lockHandle = null;

        AllocLockHandle(obj);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return GetLockObject() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockRef()
    {
        // The first reference creates the lock object and resets the count to 0, so after the
        // increment the first caller leaves the count at 1.
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            s_lockRefCount = 0;
        }
        ++s_lockRefCount;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockRef()
    {
        // When the last reference is removed the lock handle is freed, and the next AddLockRef
        // creates a fresh lock.
        if (--s_lockRefCount == 0)
        {
            FreeLockHandle();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        // Monitor.Enter on the shared lock object. Every EnterLock must be matched by ExitLock on
        // the same thread.
        Monitor.Enter(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        // Enters only if the lock exists. The result tells the caller whether a matching exit is
        // needed.
        bool _Acquired = false;
        if (IsLockInitialized())
        {
            EnterLock();
            _Acquired = true;
        }

        return _Acquired;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        // Exits only if the lock exists, and reports whether it did.
        bool _Acquired = false;
        if (IsLockInitialized())
        {
            ExitLock();
            _Acquired = true;
        }

        return _Acquired;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        // Adds a reference, creating the lock if needed, and reports whether a lock object now
        // exists.
        AddLockRef();
        return IsLockInitialized();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void UninitializeLock()
    {
        RemoveLockRef();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        // Reserves 256 bytes for 32 entries of 8 bytes each. The begin and end pointers hold the
        // same encoded value, meaning the list is empty. Returns 1 when the lock was initialized
        // and 0 otherwise.
        bool _Locked = true;
        int _Result = 0;
        if (InitializeLock() == _Locked)
        {
            var __ptr = Marshal.AllocHGlobal(256);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(__ptr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32ul;
            _Result = 1;
        }
        return _Result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
        // Sets up the app-domain exit list the same way as _initatexit_m, but returns 1 whether or
        // not the setup branch ran.
        bool _Locked = true;
        if (InitializeLock() == _Locked)
        {
            var __ptr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(__ptr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Returns the handle of the module that defines ThisModule, which ResolveMethodPointer
        // resolves tokens against.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the function-pointer value as a metadata method token, resolves it in this module,
    /// and returns the method's native entry point as a function pointer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveMethodPointer(
        delegate*<void*> methodToken)
    {
        var handle = GetThisModuleHandle();
        RuntimeMethodHandle rmh = handle.ResolveMethodHandle((int)(nint)methodToken);
        var fp = rmh.GetFunctionPointer();
        return (delegate*<void*>)fp.ToPointer();
    }
}
#endregion
