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
using String = std.cq;
using TimeObservation = System.Int32;
using TimeUnix = System.Int64;
using TimeManaged = System.DateTime;

#region Helper Functions

partial class SimApiModule
{
    internal static TimeManaged UnixTimeToManagedTime(TimeUnix timeUnix)
    {
        if (timeUnix < 0)
            return new TimeManaged(0L, DateTimeKind.Utc);

        // UNIX time is based on UTC I think
        var dateTime = new TimeManaged(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return dateTime.AddTicks(timeUnix * 10000000);
    }

    internal static TimeUnix ManagedTimeToUnixTime(TimeManaged timeManaged)
    {
        //
        // NOTE:    If the time value is invalid, simply return -1.
        //

        if (timeManaged.Ticks <= 0)
            return -1;

        if (timeManaged == TimeManaged.MaxValue)
            return -1;

        // UNIX time is based on UTC I think
        var uniTime = timeManaged.ToUniversalTime();

        var dateTime = new TimeManaged(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var diff = uniTime - dateTime;
        var unix = diff.Ticks / 10000000;

        return unix;
    }
}

#endregion
#region Native to Managed

unsafe partial class SimApiModule
{
    #region Fields

    [FixedAddressValueType]
    internal static int s_uninitialized;
    [FixedAddressValueType]
    internal static b.Progress s_initializedVtables;
    [FixedAddressValueType]
    internal static b.Progress s_initializedPerProcess;
    [FixedAddressValueType]
    internal static int s_initialized;
    [FixedAddressValueType]
    internal static bool s_isDefaultDomainInitialized;
    [FixedAddressValueType]
    internal static b.Progress s_initializedNative;
    [FixedAddressValueType]
    internal static b.Progress s_initializedPerAppDomain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType]
    internal static void* s_lockHandle;
    [FixedAddressValueType]
    internal static int s_lockRefCount;
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    #endregion
    #region Native imports

    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* DecodePointer(void* _Ptr);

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

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowLengthError(sbyte* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowOutOfRange(sbyte* p0);

    [DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("libc", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(ulong p0);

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

    internal static long Time64(long* _Time)
    {
        return _time64(_Time);
    }

    internal static void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    internal static void ExceptionPtrDestroy(std.exception_ptr* t)
    {
        __ExceptionPtrDestroy(t);
    }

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

    internal static void ContainerBaseOrphanAll(std._Container_base0* t)
    {
    }

    internal static void ContainerBaseSwap(std._Container_base0* t, std._Container_base0* other)
    {
    }

    internal static void ContainerBaseAllocProxy(std._Container_base0* t, std._Fake_allocator* allocator)
    {
    }

    internal static std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* t, std._Iterator_base12* _Right)
    {
        *(void**)t = *(void**)_Right;
        return t;
    }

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

    internal static simapi2_value_type_enum simapi2_getValueType(Item* hItem)
    {
        return (simapi2_value_type_enum)(*(int*)hItem);
    }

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

    internal static TimeUnix simapi2_connectionGetTimeCurrent(Connection* hConnection)
    {
        var conn = ConnectionRootGet((de*)hConnection);
        var dt = conn.GetCurrentTime();
        return ManagedTimeToUnixTime(dt);
    }

    internal static object[] CreateObjectArray(int count)
    {
        return new object[count];
    }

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

        try
        {
            var possiblyLoadedAssembly = Assembly.LoadFile(filePath);
            return possiblyLoadedAssembly;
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
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

        return simapi2_status_enum.Success;
    }

    internal static simapi2_status_enum simapi2_uninitialize()
    {
        AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;

        return simapi2_status_enum.Success;
    }

    internal static simapi2_status_enum simapi2_connectionClose(CppConnection* hConnection)
    {
        if (hConnection != null)
        {
            aqd((Connection*)hConnection);
            delete(hConnection, 32);
        }

        return simapi2_status_enum.Success;
    }

    internal static void* ConnectionScalarDelete(Connection* t, uint __exflag)
    {
        aqd(t);
        if ((__exflag & 1u) != 0u)
            delete(t, 32);
        return t;
    }

    internal static simapi2_status_enum simapi2_connectionReadHistoricalData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, TimeObservation timeObservation, CppVector** phVector)
    {
        return simapi2_connectionReadHistoricalDataEx(hConnection, phTags, uNumTags, timeObservation, 0, 1u, phVector);
    }

    internal static simapi2_status_enum simapi2_connectionReadBatchData(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, CppVector** phVector)
    {
        // NOTE: This uses the current timestamp for what data should be acquired or created
        var timeManaged = _time64(null);
        return simapi2_connectionReadBatchDataEx(hConnection, phTags, uNumTags, szBatch, (int)timeManaged, phVector);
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
        var vector = (Vector*)hVector;
        if (hVector != null)
        {
            aui((std.dm*)(hVector));
            delete(hVector, 24);
        }

        return simapi2_status_enum.Success;
    }

    internal static void* VectorScalarDelete(
        Vector* t, uint __exflag)
    {
        aui((std.dm*)t);
        if ((__exflag & 1u) != 0u)
            delete(t, 24);
        return t;
    }

    internal static void VectorDestruct(Vector* __this)
    {
        aui((std.dm*)__this);
    }

    internal static simapi2_status_enum simapi2_stringCreate(sbyte* szString, CppString** phString)
    {
        if (szString == null || phString == null)
            return simapi2_status_enum.InvalidArgumentError;

        var cppString = (String*)@new(32);

        var success = false;
        String* result;
        try
        {
            if (cppString != null) { result = asz(cppString, szString); success = true; }
            else { result = null; success = true; }
        }
        finally
        {
            if (!success)
            {
                delete(cppString, 32);
            }
        }

        *phString = (CppString*)result;

        return simapi2_status_enum.Success;
    }

    #endregion
    #region Native containers and managed handles

    internal static Matrix* MatrixPtrGet(
        std.dc* __this)
    {
        return *(Matrix**)__this;
    }

    internal static void MatrixPtrDestroy(
        std.dc* hMatrix)
    {
        var t = *(Matrix**)hMatrix;
        if (t != null)
            avb(t, 1u);
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Adapter.Connection ConnectionRootGet(de* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        var target = handle.Target;

        return (TALLADEX.Adapter.Connection)target;
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Adapter.Connection ConnectionRootDeref(de* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        var target = handle.Target;

        return (TALLADEX.Adapter.Connection)target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ConnectionRootFree(de* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var handle = (GCHandle)hGCHandle;
        handle.Free();
        (*(void**)t) = null;
    }

    internal static de* ConnectionRootSet(de* __this, TALLADEX.Adapter.Connection anonymous_0)
    {
        var hGCHandle = GCHandle.Alloc(anonymous_0);
        var handle = (IntPtr)hGCHandle;
        (*(void**)__this) = handle.ToPointer();
        return __this;
    }

    internal static Tag* TagPtrGet(
        std.df* __this)
    {
        return *(Tag**)__this;
    }

    internal static void TagPtrDestroy(
        std.df* __this)
    {
        Tag* __ptr = *(Tag**)__this;
        if (__ptr != null)
        {
            ave(__ptr);
            delete(__ptr, 88);
        }
    }

    internal static Node* NodePtrGet(
        std.dg* __this)
    {
        return *(Node**)__this;
    }

    internal static void NodePtrDestroy(
        std.dg* __this)
    {
        Node* __ptr = *(Node**)__this;
        if (__ptr != null)
        {
            avf(__ptr);
            delete(__ptr, 128);
        }
    }

    internal static std.dg* NodePtrVectorAt(std.dh* t, ulong _Pos)
    {
        return (std.dg*)(*(byte**)t + _Pos * 8ul);
    }

    internal static void NodePtrVectorPushBack(
        std.dh* __this,
        std.dg* _Val)
    {
        arg(__this, _Val);
    }

    internal static void NodePtrVectorDestroy(std.dh* __this)
    {
        atm(__this);
    }

    internal static std.df* TagPtrVectorAt(std.di* t,
        ulong _Pos)
    {
        return (std.df*)(*(byte**)t + _Pos * 8ul);
    }

    internal static void TagPtrVectorPushBack(
        std.di* __this,
        std.df* _Val)
    {
        aro(__this, _Val);
    }

    internal static void TagPtrVectorDestroy(std.di* __this)
    {
        atu(__this);
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Base.INode NodeRootGet(
        dj* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.INode)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void NodeRootFree(
        dj* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        gchandle.Free();
        *(void**)hGCHandle = null;
    }

    internal static dj* NodeRootSet(dj* __this, TALLADEX.Base.INode anonymous_0)
    {
        var hGCHandle = GCHandle.Alloc(anonymous_0);
        var handle = (IntPtr)hGCHandle;
        *(void**)__this = handle.ToPointer();
        return __this;
    }

    internal static Tag** TagRawVectorAt(std.da* t, ulong _Pos)
    {
        return (Tag**)(*(byte**)t + _Pos * 8ul);
    }

    internal static void TagRawVectorPushBack(
        std.da* __this,
        Tag** _Val)
    {
        arz(__this, _Val);
    }

    internal static void TagRawVectorDestroy(std.da* __this)
    {
        aub(__this);
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Base.ITag TagRootGet(
        dk* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.ITag)gchandle.Target;
    }

    [SecuritySafeCritical]
    internal static TALLADEX.Base.ITag TagRootDeref(
        dk* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        return (TALLADEX.Base.ITag)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void TagRootFree(
        dk* hGCHandle)
    {
        var native = new IntPtr(*(void**)hGCHandle);
        var gchandle = (GCHandle)native;
        gchandle.Free();
        *(void**)hGCHandle = null;
    }

    internal static dk* TagRootSet(dk* __this, TALLADEX.Base.ITag anonymous_0)
    {
        var hGCHandle = GCHandle.Alloc(anonymous_0);
        var handle = (IntPtr)hGCHandle;
        *(void**)__this = handle.ToPointer();
        return __this;
    }

    internal static Vector* VectorPtrRelease(
        std.db* t)
    {
        var result = *(Vector**)t;
        *(Vector**)t = null;
        return result;
    }

    internal static Vector* VectorPtrGet(
        std.db* scl_val)
    {
        return *(Vector**)scl_val;
    }

    internal static Vector* VectorPtrDeref(
        std.db* scl_val)
    {
        return *(Vector**)scl_val;
    }

    internal static void VectorPtrDestroy(
        std.db* scl_val)
    {
        Vector* ptr = *(Vector**)scl_val;
        if (ptr != null)
        {
            aui((std.dm*)ptr);
            delete(ptr, 24);
        }
    }

    internal static std.db* VectorArrayAt(std.dl* t, ulong _Idx)
    {
        return (std.db*)(*(byte**)t + _Idx * 8ul);
    }

    internal static void VectorArrayDestroy(
        std.dl* __this)
    {
        var ptr = *(std.db**)__this;
        if (ptr != null)
            azl(ptr, 3u);
    }

    internal static Item* ItemVectorAt(
        std.dm* t,
        ulong _Pos)
    {
        return (Item*)(*(byte**)t + _Pos * 48ul);
    }

    internal static Item* ItemVectorAtConst(
        std.dm* t,
        ulong _Pos)
    {
        return (Item*)(*(byte**)t + _Pos * 48ul);
    }

    internal static void ItemVectorDestroy(std.dm* t)
    {
        aui(t);
    }

    internal static std.dn* ItemAllocatorIdentity(
        std.dn* __this)
    {
        return __this;
    }

    internal static std.cq* StringMoveAssign(
        std.cq* __this,
        std.cq* _Right)
    {
        if (__this != _Right)
        {
            auk(__this);
            aus(__this, _Right);
        }
        return __this;
    }

    internal static std.en* CharAllocatorIdentity(
        std.en* __this)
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

    internal static std.ey* MatrixPairGetDeleter(
        std.ex* t)
    {
        return (std.ey*)t;
    }

    internal static void MatrixDelete(
        std.ey* __this,
        Matrix* _Ptr)
    {
        if (_Ptr != null)
            avb(_Ptr, 1u);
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
        if (_Ptr != null)
        {
            ave(_Ptr);
            delete(_Ptr, 88);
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
            avf(_Ptr);
            delete(_Ptr, 128);
        }
    }

    internal static std.fd* NodePtrVectorGetAllocator(std.dh* t)
    {
        return (std.fd*)t;
    }

    internal static void NodePtrVectorDestroyRange(std.dh* __this, std.dg* _First, std.dg* _Last)
    {
    }

    internal static ulong NodePtrVectorMaxSize(std.dh* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.fe* TagPtrVectorGetAllocator(std.di* t)
    {
        return (std.fe*)t;
    }

    internal static void TagPtrVectorDestroyRange(std.di* __this, std.df* _First, std.df* _Last)
    {
    }

    internal static ulong TagPtrVectorMaxSize(std.di* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.ff* TagRawVectorGetAllocator(std.da* t)
    {
        return (std.ff*)t;
    }

    internal static void TagRawVectorDestroyRange(std.da* __this, Tag** _First, Tag** _Last)
    {
    }

    internal static ulong TagRawVectorMaxSize(std.da* anonymous_0)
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
            aui((std.dm*)_Ptr);
            delete(_Ptr, 24);
        }
    }

    internal static std.fj* VectorArrayPairGetDeleter(std.fi* t)
    {
        return (std.fj*)t;
    }

    internal static std.en* StringGetAllocator(std.cq* __this)
    {
        return (std.en*)__this;
    }

    internal static std.en* StringGetAllocatorConst(std.cq* t)
    {
        return (std.en*)t;
    }

    internal static void StringMoveAssignEqual(
        std.cq* __this,
        std.cq* _Right,
        std._Equal_allocators __formal)
    {
        auk(__this);
        aus(__this, _Right);
    }

    internal static void StringBxtyDestruct(std.ev._Bxty* __this)
    {
    }

    internal static std.en* CharAllocatorCopy(std.en* __this, std.en* _Al)
    {
        return __this;
    }

    internal static void* TagScalarDelete(
        Tag* __this,
        uint __exflag)
    {
        ave(__this);
        if ((__exflag & 1u) != 0u)
            delete(__this, 88);
        return __this;
    }

    internal static void* NodeScalarDelete(
        Node* __this,
        uint __exflag)
    {
        avf(__this);
        if ((__exflag & 1u) != 0u)
            delete(__this, 128);
        return __this;
    }

    internal static std.fd* NodePtrAllocatorFrom(std.fr* __this)
    {
        return (std.fd*)__this;
    }

    internal static std.fd* NodePtrVectorGetAllocatorConst(std.dh* t)
    {
        return (std.fd*)t;
    }

    internal static void NodePtrVectorMoveRange(std.dh* __this, std.dg* _First, std.dg* _Last, std.dg* _Dest)
    {
        azf(_First, _Last, _Dest, (std.fd*)(__this));
    }

    internal static ulong NodePtrAllocatorMaxSize(std.fd* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.dg* NodePtrAllocate(std.fd* t, ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ann();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = bcd(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (std.dg*)(_Ptr);
    }

    internal static ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        ulong* t;
        if (*_Left >= *_Right)
            t = _Left;
        else
            t = _Right;

        return t;
    }

    internal static std.fe* TagPtrAllocatorFrom(std.ft* t)
    {
        return (std.fe*)t;
    }

    internal static std.fe* TagPtrVectorGetAllocatorConst(std.di* t)
    {
        return (std.fe*)t;
    }

    internal static void TagPtrVectorMoveRange(std.di* __this, std.df* _First, std.df* _Last, std.df* _Dest)
    {
        azh(_First, _Last, _Dest, (std.fe*)(__this));
    }

    internal static ulong TagPtrAllocatorMaxSize(std.fe* anonymous_0)
    {
        return 2305843009213693951ul;
    }

    internal static std.df* TagPtrAllocate(std.fe* t, ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ann();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = bcd(_Bytes);
        }
        else if (_Bytes != 0ul)
        {
            _Ptr = @new(_Bytes);
        }
        else
        {
            _Ptr = null;
        }

        return (std.df*)(_Ptr);
    }

    internal static std.ff* TagRawAllocatorFrom(std.fv* t)
    {
        return (std.ff*)t;
    }

    internal static std.ff* TagRawVectorGetAllocatorConst(std.da* t)
    {
        return (std.ff*)t;
    }

    internal static void TagRawVectorDestroyElements(std.da* __this, Tag** _First, Tag** _Last)
    {
    }

    internal static void TagRawVectorMoveRange(std.da* __this, Tag** _First, Tag** _Last, Tag** _Dest)
    {
        azj(_First, _Last, _Dest, (std.ff*)(__this));
    }

    internal static ulong TagRawAllocatorMaxSize(std.ff* t)
    {
        return 2305843009213693951ul;
    }

    internal static Tag** TagRawAllocate(std.ff* t, ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ann();
        ulong _Bytes = _Count * 8ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = bcd(_Bytes);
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

    internal static std.dn* ItemVectorGetAllocator(std.dm* t)
    {
        return (std.dn*)t;
    }

    internal static std.en* StringValGetAllocator(std.er* t)
    {
        return (std.en*)t;
    }

    internal static std.en* StringValGetAllocatorConst(std.er* t)
    {
        return (std.en*)t;
    }

    internal static void StringCopyAllocatorNoOp(std.cq* __this, std.cq* _Right)
    {
    }

    internal static ulong StringMaxSize(
        std.cq* t)
    {
        return 9223372036854775807ul;
    }

    internal static sbyte* CharAllocate(
        std.en* anonymous_0,
        ulong _Count)
    {
        void* _Ptr;
        if (_Count >= 4096ul)
        {
            _Ptr = bcd(_Count);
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

    internal static sbyte* CharMove(
        sbyte* _First1,
        sbyte* _First2,
        ulong _Count)
    {
        memmove(_First1, _First2, _Count);
        return _First1;
    }

    internal static std.fd* NodePtrAllocatorFromConst(std.fr* t)
    {
        return (std.fd*)t;
    }

    internal static void NodePtrVectorMoveRangeTagged(std.dh* __this, std.dg* _First, std.dg* _Last, std.dg* _Dest, std.bq __unnamed003)
    {
        azf(_First, _Last, _Dest, (std.fd*)(__this));
    }

    internal static std.fe* TagPtrAllocatorFromConst(std.ft* t)
    {
        return (std.fe*)t;
    }

    internal static void TagPtrVectorMoveRangeTagged(std.di* __this, std.df* _First, std.df* _Last, std.df* _Dest, std.bq __unnamed003)
    {
        azh(_First, _Last, _Dest, (std.fe*)(__this));
    }

    internal static std.ff* TagRawAllocatorFromConst(std.fv* t)
    {
        return (std.ff*)t;
    }

    internal static void TagRawVectorMoveRangeTagged(std.da* __this, Tag** _First, Tag** _Last, Tag** _Dest, std.bq __unnamed003)
    {
        azj(_First, _Last, _Dest, (std.ff*)(__this));
    }

    internal static std.dn* ItemAllocatorFrom(std.gc* t)
    {
        return (std.dn*)t;
    }

    internal static ulong CharAllocatorMaxSize(std.en* anonymous_0)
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

    internal static std.dl* VectorArrayMoveAssign(
        std.dl* __this,
        std.dl* _Right)
    {
        var _Val = *(std.db**)_Right;
        *(std.db**)_Right = null;
        *(std.db**)__this = _Val;
        return __this;
    }

    internal static std.db* VectorPtrMoveAssign(
        std.db* __this,
        std.db* _Right)
    {
        if (__this != _Right)
        {
            Vector* _Ptr = *(Vector**)_Right;
            *(Vector**)_Right = null;
            VectorPtrReset(__this, _Ptr);
        }
        return __this;
    }

    internal static std.dg* NodePtrInit(
        std.dg* __this,
        Node* _Ptr)
    {
        *(Node**)__this = _Ptr;
        return __this;
    }

    internal static std.df* TagPtrInit(
        std.df* __this,
        Tag* _Ptr)
    {
        *(Tag**)__this = _Ptr;
        return __this;
    }

    internal static std.db* VectorPtrInit(
        std.db* t,
        std.db* _Right)
    {
        Vector* _Ptr = *(Vector**)_Right;
        *(Vector**)_Right = null;
        *(Vector**)t = _Ptr;
        return t;
    }

    internal static std.dc* MatrixPtrInit(
        std.dc* t,
        std.dc* _Right)
    {
        Matrix* _Ptr = *(Matrix**)_Right;
        *(Matrix**)_Right = null;
        *(Matrix**)t = _Ptr;
        return t;
    }

    internal static std.dg* NodePtrForward(std.dg* _Arg)
    {
        return _Arg;
    }

    internal static std.dg* NodePtrAddressOf(std.dg* _Arg)
    {
        return _Arg;
    }

    internal static std.dg* NodePtrUnfancy(std.dg* _Ptr)
    {
        return _Ptr;
    }

    internal static void NodePtrMoveConstructAt(std.fd* __unnamed000, std.dg* _Ptr, std.dg* t)
    {
        Node* node = *(Node**)t;
        *(Node**)t = null;
        *(Node**)_Ptr = node;
    }

    internal static std.df* TagPtrForward(std.df* _Arg)
    {
        return _Arg;
    }

    internal static std.df* TagPtrAddressOf(std.df* _Arg)
    {
        return _Arg;
    }

    internal static std.df* TagPtrUnfancy(std.df* _Ptr)
    {
        return _Ptr;
    }

    internal static void TagPtrMoveConstructAt(std.fe* __unnamed000, std.df* _Ptr, std.df* t)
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

    internal static void TagRawConstructAt(std.ff* __unnamed000, Tag** _Ptr, Tag** t)
    {
        *_Ptr = *t;
    }

    internal static Vector* ExchangeVector(Vector** _Val, void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (Vector*)*_New_val;
        return _Result;
    }

    internal static void VectorArrayDelete(std.fj* t, std.db* _Ptr)
    {
        if (_Ptr != null)
            azl(_Ptr, 3u);
    }

    internal static std.cq* StringForward(std.cq* _Arg)
    {
        return _Arg;
    }

    internal static ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        ulong* t;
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

    internal static std.cq* StringMove(std.cq* _Val)
    {
        return _Val;
    }

    internal static std.en* CharAllocatorForward(std.en* _Arg)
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

    internal static void SwapAllocatorsNoOp(std.en* _Left, std.en* _Right)
    {
    }

    internal static ulong PointerArrayBytes(ulong _Count)
    {
        if (_Count > 2305843009213693951ul)
            ann();
        return _Count * 8ul;
    }

    internal static void* AllocateBytes(ulong _Bytes)
    {
        if (_Bytes >= 4096ul)
            return bcd(_Bytes);
        if (_Bytes != 0ul)
            return @new(_Bytes);
        return null;
    }

    internal static void DestroyTagRawRange(Tag** _First, Tag** _Last, std.ff* _Al)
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

    internal static std.dg* UnwrapNodePtrIterator(std.dg** _It)
    {
        return *_It;
    }

    internal static std.df* UnwrapTagPtrIterator(std.df** _It)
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

    internal static void ItemVectorTidyGuard(std.gm* t)
    {
        var ptr = *(std.dm**)t;
        if (ptr != null)
            aui(ptr);
    }

    internal static Matrix* MatrixPtrRelease(std.dc* t)
    {
        var result = *(Matrix**)t;
        *(Matrix**)t = null;
        return result;
    }

    internal static std.ey* MatrixPtrGetDeleter(std.dc* t)
    {
        return (std.ey*)t;
    }

    internal static std.dg* NodePtrVectorUninitializedMove(std.dh* t, std.dg* _First, std.dg* _Last, std.dg* _Dest)
    {
        return azf(_First, _Last, _Dest, (std.fd*)t);
    }

    internal static std.fd* NodePtrAllocatorIdentity(std.fd* t)
    {
        return t;
    }

    internal static std.df* TagPtrVectorUninitializedMove(std.di* t, std.df* _First, std.df* _Last, std.df* _Dest)
    {
        return azh(_First, _Last, _Dest, (std.fe*)t);
    }

    internal static std.fe* TagPtrAllocatorIdentity(std.fe* t)
    {
        return t;
    }

    internal static Tag** TagRawVectorUninitializedMove(std.da* t, Tag** _First, Tag** _Last, Tag** _Dest)
    {
        return azj(_First, _Last, _Dest, (std.ff*)t);
    }

    internal static std.ff* TagRawAllocatorIdentity(std.ff* t)
    {
        return t;
    }

    internal static void VectorPtrReset(std.db* t, Vector* _Ptr)
    {
        Vector* old = *(Vector**)t;
        *(Vector**)t = _Ptr;
        if (old != null)
        {
            aui((std.dm*)old);
            delete(old, 24);
        }
    }

    internal static std.fh* VectorPtrGetDeleter(std.db* t)
    {
        return (std.fh*)t;
    }

    internal static std.db* VectorArrayRelease(std.dl* t)
    {
        var result = *(std.db**)t;
        *(std.db**)t = null;
        return result;
    }

    internal static std.fj* VectorArrayGetDeleter(std.dl* t)
    {
        return (std.fj*)t;
    }

    internal static void ItemVectorReserve(std.dm* t, ulong _Newcapacity)
    {
        if (_Newcapacity > 384307168202282325ul)
            bat();
        bau(t, _Newcapacity);
    }

    internal static Item* ItemVectorValueInit(std.dm* t, Item* _Dest, ulong _Count, std._Value_init_tag __unnamed002)
    {
        return bcp(_Dest, _Count, (std.dn*)t);
    }

    internal static ulong ItemVectorMaxSize(std.dm* t)
    {
        return 384307168202282325ul;
    }

    internal static std.ev._Bxty* StringBxtyConstruct(std.ev._Bxty* t)
    {
        *(void**)t = null;
        return t;
    }

    internal static std.dn* ItemVectorGetAllocatorConst(std.dm* t)
    {
        return (std.dn*)t;
    }

    internal static ulong ItemAllocatorMaxSize(std.dn* anonymous_0)
    {
        return 384307168202282325ul;
    }

    internal static Item* ItemAllocate(std.dn* t, ulong _Count)
    {
        if (_Count > 384307168202282325ul)
            ann();
        ulong _Bytes = _Count * 48ul;
        void* _Ptr;
        if (_Bytes >= 4096ul)
        {
            _Ptr = bcd(_Bytes);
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

    internal static std.dn* ItemAllocatorFromConst(std.gc* t)
    {
        return (std.dn*)t;
    }

    internal static std.dg* NodePtrInit(
        std.dg* __this,
        std.dg* _Right)
    {
        Node* _Ptr = *(Node**)_Right;
        *(Node**)_Right = null;
        *(Node**)__this = _Ptr;
        return __this;
    }

    internal static std.df* TagPtrInit(
        std.df* __this,
        std.df* _Right)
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

    internal static std.db* VectorPtrInit(
        std.db* t)
    {
        *(Vector**)t = null;
        return t;
    }

    internal static std.dl* VectorArrayInit(
        std.dl* __this,
        std.db* _Ptr)
    {
        *(std.db**)__this = _Ptr;
        return __this;
    }

    internal static std.fj* VectorArrayDeleterForward(
        std.fj* _Arg)
    {
        return _Arg;
    }

    internal static std.fi* VectorArrayPairConstruct(
        std.fi* t,
        std._One_then_variadic_args_t __unnamed000,
        std.fj* _Val1,
        std.db** _Vals)
    {
        *(std.db**)t = *_Vals;
        return t;
    }

    internal static ulong* ForwardULongPtr(
        ulong* _Arg)
    {
        return _Arg;
    }

    internal static std.db* VectorPtrInit(
        std.db* t,
        Vector* _Ptr)
    {
        *(Vector**)t = _Ptr;
        return t;
    }

    internal static std.db* VectorPtrRefForward(
        std.db* _Val)
    {
        return _Val;
    }

    internal static std.fh* VectorDeleterForward(
        std.fh* _Arg)
    {
        return _Arg;
    }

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

    internal static std.dc* MatrixPtrInit(
        std.dc* __this,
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
        std.dg* _It)
    {
        return _It;
    }

    internal static void* TagPtrVoidify(
        std.df* _It)
    {
        return _It;
    }

    internal static void* TagRawVoidify(
        Tag** _It)
    {
        return _It;
    }

    internal static std.dn* ItemAllocatorForward(
        std.dn* _Arg)
    {
        return _Arg;
    }

    internal static std.en* CharAllocatorAddressOf(
        std.en* _Arg)
    {
        return _Arg;
    }

    internal static void NodePtrAllocatorDestroy(
        std.fd* __unnamed000,
        std.dg* _Ptr)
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

    internal static void TagPtrAllocatorDestroy(
        std.fe* __unnamed000,
        std.df* _Ptr)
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

    internal static std.db* ExchangeVectorArray(
        std.db** _Val,
        void** _New_val)
    {
        var _Result = *_Val;
        *_Val = (std.db*)*_New_val;
        return _Result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CharAllocatorsEqual(
        std.en* _Lhs,
        std.en* _Rhs)
    {
        return true;
    }

    internal static ulong ItemArrayBytes(ulong _Count)
    {
        if (_Count > 384307168202282325ul)
            ann();
        return _Count * 48ul;
    }

    internal static void* NodePtrScalarDelete(
        std.dg* t,
        uint __exflag)
    {
        NodePtrDestroy(t);
        if ((__exflag & 1u) != 0)
            delete(t, 8);
        return t;
    }

    internal static void* TagPtrScalarDelete(
        std.df* t,
        uint __exflag)
    {
        TagPtrDestroy(t);
        if ((__exflag & 1u) != 0)
            delete(t, 8);
        return t;
    }

    internal static Tag* TagPtrRelease(
        std.df* t)
    {
        var result = *(Tag**)t;
        *(Tag**)t = null;
        return result;
    }

    internal static std.fa* TagPtrGetDeleter(
        std.df* t)
    {
        return (std.fa*)(t);
    }

    internal static Node* NodePtrRelease(
        std.dg* t)
    {
        var result = *(Node**)t;
        *(Node**)t = null;
        return result;
    }

    internal static std.fc* NodePtrGetDeleter(
        std.dg* t)
    {
        return (std.fc*)t;
    }

    internal static std.fc* NodeDeleterForward(
        std.fc* _Arg)
    {
        return _Arg;
    }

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

    internal static std.en* CharAllocatorMove(
        std.en* _Arg)
    {
        return _Arg;
    }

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
        std.db** _Vals)
    {
        *(std.db**)t = *_Vals;
        return t;
    }

    internal static std.db** VectorArrayPtrForward(
        std.db** _Arg)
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

    internal static std.en* CharAllocatorConstRef(
        std.en* _Arg)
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

    internal static void StringHolderDestroy(
        std.hd* __this)
    {
        var __ptr = *(std.cq**)__this;
        if (__ptr != null)
            auk(__ptr);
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

    internal static std.db** VectorArrayPtrMove(
        std.db** _Arg)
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

    internal static void* @new(
        ulong __formal,
        void* _Where,
        d.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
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
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsShutdownInProgress()
    {
        return (beq() && !aji) ||
            (ber() && !ajo && (int)__scrt_current_native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReadStartupFlag()
    {
        return ajg;
    }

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
        s_initializedNative = b.Progress.NotStarted;
    }

    internal static void ResetInitializedVtables()
    {
        s_initializedVtables = b.Progress.NotStarted;
    }

    internal static void ResetInitializedPerAppDomain()
    {
        s_initializedPerAppDomain = b.Progress.NotStarted;
    }

    internal static void ResetInitializedPerProcess()
    {
        s_initializedPerProcess = b.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static void InitializeDefaultAppDomain(
        b.LanguageSupport* t)
    {
        SetLoadErrorMessage((js*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        beu();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void InitializeUninitializer(
        b.LanguageSupport* t)
    {
        SetLoadErrorMessage((js*)t, "The C++ module failed to load during registration for the unload events.\n");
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
        if (s_initialized != 0 && Interlocked.Exchange(ref s_uninitialized, 1) == 0)
        {
            bool lastDomain = Interlocked.Decrement(ref ajj) == 0;
            RunAppExitCallbacks();
            if (lastDomain)
                bfl();
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void CleanupFailedLoad(
        b.LanguageSupport* t,
        Exception innerException)
    {
        try
        {
            bool lastDomain = Interlocked.Decrement(ref ajj) == 0;
            RunAppExitCallbacks();
            if (lastDomain)
                bfl();
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    [SecurityCritical]
    internal static b.LanguageSupport* LanguageSupportConstruct(
        b.LanguageSupport* t)
    {
        AllocLoadErrorHandle((js*)t);
        return t;
    }

    [SecurityCritical]
    internal static void LanguageSupportDestruct(
        b.LanguageSupport* t)
    {
        FreeLoadErrorHandle((js*)t);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void LanguageSupportInitialize(
        b.LanguageSupport* t)
    {
        bool domainCounted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetLoadErrorMessage((js*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ajj);
                domainCounted = true;
            }

            bfi(t);
        }
        catch (Exception exception)
        {
            if (domainCounted)
                CleanupFailedLoad(t, exception);
            ThrowModuleLoadException(GetLoadErrorMessage((js*)t), exception);
        }
    }

    [SecuritySafeCritical]
    internal static string GetLoadErrorMessage(
        js* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        return (string)(gchandle.Target);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static js* SetLoadErrorMessage(
        js* t,
        string anonymous_0)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        gchandle.Target = anonymous_0;
        return t;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeLoadErrorHandle(
        js* t)
    {
        var hGCHandle = new IntPtr(*(void**)t);
        var gchandle = (GCHandle)hGCHandle;
        gchandle.Free();
        *(void**)t = null;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static js* AllocLoadErrorHandle(
        js* t)
    {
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
        __ehvec_dtor(ptr, size, (ulong)count, destructor);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void __ehvec_ctor(void* ptr, ulong size, int count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
    {
        __ehvec_ctor(ptr, size, (ulong)count, constructor, destructor);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static ValueType GetLockHandle()
    {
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
        s_lockHandle = null;

        bfy(obj);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return bfz() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockRef()
    {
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
        if (--s_lockRefCount == 0)
        {
            bga();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(bfz());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(bfz());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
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
        bool _Locked = true;
        int _Result = 0;
        if (InitializeLock() == _Locked)
        {
            var __ptr = Marshal.AllocHGlobal(256);
            alr = (delegate*<void>*)EncodePointer(__ptr.ToPointer());
            alv = alr;
            als = 32ul;
            _Result = 1;
        }
        return _Result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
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
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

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
