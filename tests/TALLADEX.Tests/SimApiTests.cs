/*
 * Calls the exported simapi2 functions of SimApiModule directly with raw pointers, as a native
 * caller would, against a PlantServer whose plant holds a Plant node with a Unit node of two tags.
 * Strings go in as pinned, null-terminated UTF-8 bytes, and node, tag and item vectors are walked
 * through their _Myfirst and _Mylast pointers. Handles from open and the read calls are released
 * with simapi2_connectionClose and simapi2_vectorFree. Further tests cover argument errors, the
 * refused writes, Unix time conversion and assembly resolution.
 */
using System;
using System.Reflection;
using System.Text;
using Xunit;
using static TALLADEX.Tests.PlantServer;

namespace TALLADEX.Tests
{
    public unsafe class SimApiTests
    {
        private static simapi2_status_enum Open(string name, simapi2_connection_struct** phConnection)
        {
            // The name stays pinned while the call runs and ends in a zero byte, since the export
            // reads a C string.
            fixed (byte* szName = Encoding.UTF8.GetBytes(name + "\0"))
                return SimApiModule.simapi2_connectionOpen((sbyte*)szName, phConnection);
        }

        private static SimApiModule.Node* Child(std.NodePtrVector* nodes, string name)
        {
            // The element count is the distance between the vector's first and last pointers.
            for (ulong i = 0; i < (ulong)(nodes->_Mylast - nodes->_Myfirst); i++)
            {
                SimApiModule.Node* node = SimApiModule.NodePtrGet(SimApiModule.NodePtrVectorAt(nodes, i));
                if (SimApiModule.NodeRootGet(&node->root).GetName() == name)
                    return node;
            }
            // An unknown name throws, so the test fails at the lookup rather than on a null
            // pointer.
            throw new Exception("no node " + name);
        }

        private static SimApiModule.Node* UnitNode(simapi2_connection_struct* hConnection)
        {
            // Walks from the connection's top node "root" to Plant and then Unit, the path that
            // Unit builds.
            return Child(&Child(&Child(&SimApiModule.GetConnection(hConnection)->nodes, "root")->nodes, "Plant")->nodes, "Unit");
        }

        private static simapi2_tag_struct*[] Tags(SimApiModule.Node* node)
        {
            var tags = new simapi2_tag_struct*[node->tags._Mylast - node->tags._Myfirst];
            for (int i = 0; i < tags.Length; i++)
                tags[i] = (simapi2_tag_struct*)SimApiModule.TagPtrGet(SimApiModule.TagPtrVectorAt(&node->tags, (ulong)i));
            return tags;
        }

        private static SimApiModule.Item* Item(simapi2_vector_struct* hVector, int index)
        {
            return SimApiModule.ItemVectorAt(&SimApiModule.GetVector(hVector)->items, (ulong)index);
        }

        private static PlantServer Unit(Action<TALLADEX.Adapter.Configuration> configure = null)
        {
            // Level and Phase change at -1000, -300 and -100 seconds from the server's start.
            return new PlantServer(Plant(Node("Plant", Node("Unit",
                Tag("Level", -1000, 1.0, -300, 2.0, -100, 3.0), Tag("Phase", -1000, "heat", -300, "hold", -100, "rest")))), configure);
        }

        [Fact]
        public void OpenBuildsTheTreeOfHandles()
        {
            using var server = Unit();
            simapi2_connection_struct* hConnection;
            // Initialize is called before the first open here, and close and uninitialize are
            // called at the end in reverse order.
            Assert.Equal(simapi2_status_enum.Success, SimApiModule.simapi2_initialize());
            Assert.Equal(simapi2_status_enum.Success, Open(server.Name, &hConnection));

            SimApiModule.Connection* connection = SimApiModule.GetConnection(hConnection);
            simapi2_tag_struct*[] tags = Tags(UnitNode(hConnection));
            Assert.Equal(2, tags.Length);
            Assert.Equal("Level", SimApiModule.TagRootGet(&SimApiModule.GetTag(tags[0])->root).GetName());
            Assert.Equal("Phase", SimApiModule.TagRootGet(&SimApiModule.GetTag(tags[1])->root).GetName());
            // The "root" handle wraps the very node object the adapter connection returns as its
            // first node.
            Assert.Same(SimApiModule.ConnectionRootGet(&connection->root).GetNode(0), SimApiModule.NodeRootGet(&Child(&connection->nodes, "root")->root));

            SimApiModule.simapi2_connectionClose(hConnection);
            SimApiModule.simapi2_uninitialize();
        }

        [Fact]
        public void ReadsHistoricalDataIntoItems()
        {
            using var server = Unit();
            simapi2_connection_struct* hConnection;
            Open(server.Name, &hConnection);
            simapi2_tag_struct*[] tags = Tags(UnitNode(hConnection));
            simapi2_vector_struct* hVector;
            // The observation time is 200 seconds back in Unix seconds, so the samples in force
            // are those from -300: Level 2.0 and Phase "hold".
            int timeObservation = (int)SimApiModule.ManagedTimeToUnixTime(DateTime.UtcNow) - 200;

            fixed (simapi2_tag_struct** phTags = tags)
                Assert.Equal(simapi2_status_enum.Success, SimApiModule.simapi2_connectionReadHistoricalData(hConnection, phTags, 2, timeObservation, &hVector));

            // Items follow the tag order and each carries its own type: a double for Level, a
            // string for Phase.
            Assert.Equal(simapi2_value_type_enum.Double, SimApiModule.simapi2_getValueType(Item(hVector, 0)));
            Assert.Equal(2.0, Item(hVector, 0)->value);
            Assert.Equal(simapi2_value_type_enum.String, SimApiModule.simapi2_getValueType(Item(hVector, 1)));
            Assert.Equal("hold", new string(Item(hVector, 1)->text._Ptr));
            // The vector came from the read call and is freed through this export.
            Assert.Equal(simapi2_status_enum.Success, SimApiModule.simapi2_vectorFree(hVector));
            SimApiModule.simapi2_connectionClose(hConnection);
        }

        [Fact]
        public void ReadsBatchDataAsMissingItems()
        {
            using var server = Unit();
            simapi2_connection_struct* hConnection;
            Open(server.Name, &hConnection);
            simapi2_tag_struct*[] tags = Tags(UnitNode(hConnection));
            simapi2_vector_struct* hVector;

            fixed (byte* szBatch = Encoding.UTF8.GetBytes("Filling\0"))
            fixed (simapi2_tag_struct** phTags = tags)
                Assert.Equal(simapi2_status_enum.Success, SimApiModule.simapi2_connectionReadBatchData(hConnection, phTags, 2, (sbyte*)szBatch, &hVector));

            std.ItemVector* items = &SimApiModule.GetVector(hVector)->items;
            // The batch read returns one item per tag, each typed Missing.
            Assert.Equal(2, items->_Mylast - items->_Myfirst);
            Assert.Equal(simapi2_value_type_enum.Missing, SimApiModule.simapi2_getValueType(Item(hVector, 0)));
            Assert.Equal(simapi2_value_type_enum.Missing, SimApiModule.simapi2_getValueType(Item(hVector, 1)));
            SimApiModule.simapi2_vectorFree(hVector);
            SimApiModule.simapi2_connectionClose(hConnection);
        }

        [Fact]
        public void CloseClosesTheAdapterConnection()
        {
            using var server = Unit();
            simapi2_connection_struct* hConnection;
            Open(server.Name, &hConnection);

            Assert.Equal(simapi2_status_enum.Success, SimApiModule.simapi2_connectionClose(hConnection));
            // After closing the handle, the adapter log holds "Connection closed".
            Assert.Contains("Connection closed", server.Log);
        }

        [Fact]
        public void OpenFailsWithAWrongPasswordOrNoName()
        {
            using var server = Unit(c => c.Password = "wrong");
            simapi2_connection_struct* hConnection = null;

            // A refused login returns ConnectionError and leaves the handle null; a null name
            // gives InvalidArgumentError.
            Assert.Equal(simapi2_status_enum.ConnectionError, Open(server.Name, &hConnection));
            Assert.True(hConnection == null);
            Assert.Equal(simapi2_status_enum.InvalidArgumentError, SimApiModule.simapi2_connectionOpen(null, &hConnection));
        }

        [Fact]
        public void RefusesANullStringAndAllWrites()
        {
            simapi2_string_struct* hString;
            Assert.Equal(simapi2_status_enum.InvalidArgumentError, SimApiModule.simapi2_stringCreate(null, &hString));
            // Each write export returns NotImplementedError, here even with null arguments.
            Assert.Equal(simapi2_status_enum.NotImplementedError, SimApiModule.simapi2_connectionWriteHistoricalData(null, null, 0, 0, null));
            Assert.Equal(simapi2_status_enum.NotImplementedError, SimApiModule.simapi2_connectionWriteHistoricalDataEx(null, null, 0, 0, 0, 0, null));
            Assert.Equal(simapi2_status_enum.NotImplementedError, SimApiModule.simapi2_connectionWriteBatchData(null, null, 0, null, null));
            Assert.Equal(simapi2_status_enum.NotImplementedError, SimApiModule.simapi2_connectionWriteBatchDataEx(null, null, 0, null, 0, null));
            Assert.Equal(simapi2_status_enum.NotImplementedError, SimApiModule.simapi2_connectionWriteDiscreteData(null, null, 0, null, 0, null));
        }

        [Fact]
        public void ConvertsUnixAndManagedTimes()
        {
            var time = new DateTime(2026, 12, 10, 8, 30, 15, DateTimeKind.Utc);
            // A whole-second UTC time survives the round trip.
            Assert.Equal(time, SimApiModule.UnixTimeToManagedTime(SimApiModule.ManagedTimeToUnixTime(time)));
            Assert.Equal(1796891415L, SimApiModule.ManagedTimeToUnixTime(time));
            // Negative Unix seconds such as -5 map to tick 0, and DateTime.MaxValue maps to -1.
            Assert.Equal(0L, SimApiModule.UnixTimeToManagedTime(-5).Ticks);
            Assert.Equal(-1L, SimApiModule.ManagedTimeToUnixTime(DateTime.MaxValue));
        }

        [Fact]
        public void ResolveAssemblyFindsLoadedAssemblies()
        {
            Assembly adapter = typeof(TALLADEX.Adapter.Connection).Assembly;
            // The resolver returns an already loaded assembly whose full name matches, and null
            // when none does.
            Assert.Same(adapter, SimApiModule.ResolveAssembly(null, new ResolveEventArgs(adapter.FullName)));
            Assert.Null(SimApiModule.ResolveAssembly(null, new ResolveEventArgs("No.Such.Assembly, Version=1.0.0.0")));
        }
    }
}
