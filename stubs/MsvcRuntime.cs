// Stand-in for the MSVC C++ runtime (the C++ standard library and the C++/CLI start-up code) that the
// mixed-mode SimApi module was linked with. It holds the std types that TALLADEX.SimApi.mixed.cs names,
// the std::string and std::vector members that its jobs reach, done for real over the module's own @new
// and delete, and plain stand-ins for the module load and unload plumbing, which nothing starts on .NET.
using System;
using System.Runtime.InteropServices;
using Item = SimApiModule.Item;
using Tag = SimApiModule.Tag;

namespace std
{
    // std::string: the characters always on the heap, _Mysize of them and a terminating zero.
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal unsafe struct basic_string { [FieldOffset(0)] internal sbyte* _Ptr; [FieldOffset(16)] internal ulong _Mysize; [FieldOffset(24)] internal ulong _Myres; }

    // std::vector<std::unique_ptr<Node>>, std::vector<std::unique_ptr<Tag>>, std::vector<Tag*>, std::vector<Item>.
    internal unsafe struct NodePtrVector { internal NodePtr* _Myfirst; internal NodePtr* _Mylast; internal NodePtr* _Myend; }
    internal unsafe struct TagPtrVector { internal TagPtr* _Myfirst; internal TagPtr* _Mylast; internal TagPtr* _Myend; }
    internal unsafe struct TagRawVector { internal Tag** _Myfirst; internal Tag** _Mylast; internal Tag** _Myend; }
    internal unsafe struct ItemVector { internal Item* _Myfirst; internal Item* _Mylast; internal Item* _Myend; }

    // std::unique_ptr of Vector, of Matrix, of Tag, of Node, and of an array of unique_ptr<Vector>.
    internal unsafe struct VectorPtr { internal void* _Ptr; }
    internal unsafe struct MatrixPtr { internal void* _Ptr; }
    internal unsafe struct TagPtr { internal void* _Ptr; }
    internal unsafe struct NodePtr { internal void* _Ptr; }
    internal unsafe struct VectorArray { internal VectorPtr* _Ptr; }

    // std::allocator of Item, of char, of unique_ptr<Node>, of unique_ptr<Tag> and of Tag*.
    internal struct ItemAllocator { }
    internal struct CharAllocator { }
    internal struct NodePtrAllocator { }
    internal struct TagPtrAllocator { }
    internal struct TagRawAllocator { }

    internal struct _Container_base0 { }
    internal struct _Equal_allocators { }
    internal struct _Fake_allocator { }
    internal struct _Fake_proxy_ptr_impl { }
    internal struct _Iterator_base12 { }
    internal struct _One_then_variadic_args_t { }
    internal struct _Value_init_tag { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct bq { }
    internal struct cs { }
    internal struct er { }
    internal struct ev { internal struct _Bxty { } }
    internal struct ex { }
    internal struct exception_ptr { }
    internal struct ey { }
    internal struct ez { }
    internal struct fa { }
    internal struct fb { }
    internal struct fc { }
    internal struct fg { }
    internal struct fh { }
    internal struct fi { }
    internal struct fj { }
    internal struct fr { }
    internal struct ft { }
    internal struct fv { }
    internal struct gc { }
    internal struct gj { }
    internal struct gm { }
    internal struct hd { }
}

namespace CrtImplementationDetails
{
    internal enum Progress { NotStarted }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// nestedException is dropped here, whereas the C++/CLI runtime's class keeps it as its
        /// NestedException property.
        /// </summary>
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException) { }
    }

    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        internal void AddHandler(EventHandler handler) { AppDomain.CurrentDomain.ProcessExit += handler; }
    }

    internal sealed class ThisModule { }

    internal struct LanguageSupport { internal SimApiModule.StringRoot _loadErrorMessage; }

    internal struct __clr_placement_new_t { }
}

unsafe partial class SimApiModule
{
    internal struct StringRoot { internal void* _Handle; }
    internal struct _s__ThrowInfo { }
    internal struct __std_exception_data { }
    internal struct _EXCEPTION_POINTERS { }
    internal enum __scrt_native_startup_state { uninitialized }

    #region std::string

    /// <summary>
    /// Every string goes to the heap with a capacity equal to its length, unlike MSVC's
    /// std::string, which keeps up to 15 characters inside the object and reports a capacity of 15
    /// for them.
    /// </summary>
    internal static std.basic_string* StringConstruct(std.basic_string* t, sbyte* _Ptr)
    {
        ulong length = 0;
        while (_Ptr[length] != 0)
            length++;
        t->_Ptr = CharAllocate((std.CharAllocator*)t, length + 1);
        CharMove(t->_Ptr, _Ptr, length + 1);
        t->_Mysize = length;
        t->_Myres = length;
        return t;
    }

    internal static void StringTidy(std.basic_string* t)
    {
        if (t->_Ptr != null)
            delete(t->_Ptr, t->_Myres + 1);
        *t = default;
    }

    internal static std.basic_string* StringTakeContents(std.basic_string* t, std.basic_string* _Right)
    {
        *t = *_Right;
        *_Right = default;
        return t;
    }

    #endregion
    #region std::vector<Item>

    internal static void ItemVectorTidy(std.ItemVector* t)
    {
        for (Item* item = t->_Myfirst; item != t->_Mylast; item++)
            StringTidy(&item->text);
        if (t->_Myfirst != null)
            delete(t->_Myfirst, (ulong)(t->_Myend - t->_Myfirst) * (ulong)sizeof(Item));
        *t = default;
    }

    internal static void ItemVectorReallocate(std.ItemVector* t, ulong _Newcapacity)
    {
        ulong capacity = (ulong)(t->_Myend - t->_Myfirst);
        if (_Newcapacity <= capacity)
            return;
        ulong size = (ulong)(t->_Mylast - t->_Myfirst);
        Item* first = ItemAllocate((std.ItemAllocator*)t, _Newcapacity);
        if (t->_Myfirst != null)
        {
            Buffer.MemoryCopy(t->_Myfirst, first, _Newcapacity * (ulong)sizeof(Item), size * (ulong)sizeof(Item));
            delete(t->_Myfirst, capacity * (ulong)sizeof(Item));
        }
        t->_Myfirst = first;
        t->_Mylast = first + size;
        t->_Myend = first + _Newcapacity;
    }

    internal static void ThrowVectorTooLong()
    {
        // Throws InvalidOperationException where MSVC throws std::length_error.
        throw new InvalidOperationException("vector too long");
    }

    internal static Item* ItemUninitializedValueConstruct(Item* _Dest, ulong _Count, std.ItemAllocator* _Al)
    {
        new Span<byte>(_Dest, checked((int)(_Count * (ulong)sizeof(Item)))).Clear();
        return _Dest + _Count;
    }

    #endregion
    #region std::vector of unique_ptr<Node>, of unique_ptr<Tag> and of Tag*

    // The three vectors hold 8-byte pointers: first, last and end, as void**.
    private static void PointerVectorPushBack(void*** t, void* value)
    {
        if (t[1] == t[2])
        {
            ulong size = (ulong)(t[1] - t[0]);
            // Capacity starts at 4 and doubles, unlike MSVC's vector, which grows by half its
            // current capacity.
            ulong capacity = size == 0 ? 4 : size * 2;
            var first = (void**)AllocateBytes(PointerArrayBytes(capacity));
            if (t[0] != null)
            {
                Buffer.MemoryCopy(t[0], first, capacity * 8ul, size * 8ul);
                delete(t[0], size * 8ul);
            }
            t[0] = first;
            t[1] = first + size;
            t[2] = first + capacity;
        }
        *t[1]++ = value;
    }

    private static void PointerVectorFree(void*** t)
    {
        if (t[0] != null)
            delete(t[0], (ulong)(t[2] - t[0]) * 8ul);
        t[0] = t[1] = t[2] = null;
    }

    internal static void NodePtrVectorEmplaceBack(std.NodePtrVector* t, std.NodePtr* _Val)
    {
        PointerVectorPushBack((void***)t, NodePtrRelease(_Val));
    }

    internal static void NodePtrVectorTidy(std.NodePtrVector* t)
    {
        for (std.NodePtr* node = t->_Myfirst; node != t->_Mylast; node++)
            NodePtrDestroy(node);
        PointerVectorFree((void***)t);
    }

    internal static std.NodePtr* NodePtrUninitializedMove(std.NodePtr* _First, std.NodePtr* _Last, std.NodePtr* _Dest, std.NodePtrAllocator* _Al)
    {
        for (; _First != _Last; _First++, _Dest++)
            NodePtrMoveConstructAt(_Al, _Dest, _First);
        return _Dest;
    }

    internal static void TagPtrVectorEmplaceBack(std.TagPtrVector* t, std.TagPtr* _Val)
    {
        PointerVectorPushBack((void***)t, TagPtrRelease(_Val));
    }

    internal static void TagPtrVectorTidy(std.TagPtrVector* t)
    {
        for (std.TagPtr* tag = t->_Myfirst; tag != t->_Mylast; tag++)
            TagPtrDestroy(tag);
        PointerVectorFree((void***)t);
    }

    internal static std.TagPtr* TagPtrUninitializedMove(std.TagPtr* _First, std.TagPtr* _Last, std.TagPtr* _Dest, std.TagPtrAllocator* _Al)
    {
        for (; _First != _Last; _First++, _Dest++)
            TagPtrMoveConstructAt(_Al, _Dest, _First);
        return _Dest;
    }

    internal static void TagRawVectorEmplaceBack(std.TagRawVector* t, Tag** _Val)
    {
        PointerVectorPushBack((void***)t, *_Val);
    }

    internal static void TagRawVectorTidy(std.TagRawVector* t)
    {
        PointerVectorFree((void***)t);
    }

    internal static Tag** TagRawUninitializedMove(Tag** _First, Tag** _Last, Tag** _Dest, std.TagRawAllocator* _Al)
    {
        for (; _First != _Last; _First++, _Dest++)
            TagRawConstructAt(_Al, _Dest, _First);
        return _Dest;
    }

    #endregion
    #region Allocation

    // The vector deleting destructor of an array of unique_ptr<Vector>: its count stands before it.
    internal static void* VectorPtrArrayDelete(std.VectorPtr* t, uint __flags)
    {
        ulong* cookie = (ulong*)t - 1;
        for (ulong i = *cookie; i > 0; i--)
            VectorPtrDestroy(t + i - 1);
        if ((__flags & 1u) != 0u)
            delete(cookie, *cookie * 8ul + 8ul);
        return t;
    }

    internal static void ThrowBadArrayNewLength()
    {
        // Throws OverflowException where MSVC throws std::bad_array_new_length.
        throw new OverflowException("bad array new length");
    }

    internal static void* AllocateLarge(ulong _Bytes)
    {
        // Allocates plainly, without the alignment padding and stored back pointer that MSVC adds
        // for blocks of 4096 bytes or more.
        return @new(_Bytes);
    }

    internal static void __ehvec_dtor(void* ptr, ulong size, ulong count, delegate*<void*, void> destructor)
    {
        while (count-- > 0)
            destructor((byte*)ptr + count * size);
    }

    internal static void __ehvec_ctor(void* ptr, ulong size, ulong count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
    {
        // The destructor argument is ignored, so a throwing constructor leaves the elements
        // already built in place; the MSVC helper destroys them before rethrowing.
        for (ulong i = 0; i < count; i++)
            constructor((byte*)ptr + i * size);
    }

    #endregion
    #region C++/CLI start-up state

    internal static bool aji;
    internal static bool ajo;
    internal static bool s_startupFlag;
    internal static int s_domainCount;
    internal static bool ajl;
    internal static delegate*<void>* __onexitbegin_m;
    internal static delegate*<void>* __onexitend_m;
    internal static ulong __exit_list_size_m;
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    internal static bool beq() { return false; }
    internal static bool ber() { return false; }
    /// <summary>
    /// Does nothing here, whereas the C++/CLI runtime runs the module's initializers at this point.
    /// </summary>
    internal static void LanguageSupportInitializeCore(CrtImplementationDetails.LanguageSupport* t) { }
    internal static void InitializeDefaultAppDomainCore() { }
    internal static void OnLastDomainUnload() { }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }

    internal static void AllocLockHandle(object obj)
    {
        s_lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(obj)).ToPointer();
    }

    internal static object GetLockObject()
    {
        return s_lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(s_lockHandle)).Target;
    }

    internal static void FreeLockHandle()
    {
        GCHandle.FromIntPtr(new IntPtr(s_lockHandle)).Free();
        s_lockHandle = null;
    }

    #endregion
}
