/*
 * Drives the adapter's Connection against a PlantServer built for each test, checking the browsed
 * node tree, the extra MAX and MIN nodes, current and historical reads, a failed login and reading
 * on after a token expires. Sample times in each plant are seconds relative to the server's start,
 * so the expected values follow from which samples lie before now or inside a window. The helpers
 * walk nodes by index through GetNumNodes and GetNode, and size read buffers from GetNumTags,
 * because the reads fill arrays the caller supplies.
 */
using System;
using System.Linq;
using System.Threading;
using TALLADEX.Adapter;
using TALLADEX.Base;
using Xunit;
using static TALLADEX.Tests.PlantServer;

namespace TALLADEX.Tests
{
    public class ConnectionTests
    {
        private static INode Find(INode node, params string[] path)
        {
            // Single throws when a name is missing or repeated among the children, so a wrong path
            // fails the test at once.
            foreach (string name in path)
                node = Enumerable.Range(0, node.GetNumNodes()).Select(node.GetNode).Single(n => n.GetName() == name);
            return node;
        }

        private static string[] NodeNames(INode node)
        {
            return Enumerable.Range(0, node.GetNumNodes()).Select(i => node.GetNode(i).GetName()).ToArray();
        }

        private static ITag[] Tags(INode node)
        {
            return Enumerable.Range(0, node.GetNumTags()).Select(node.GetTag).ToArray();
        }

        private static object[] ReadCurrent(IConnection connection, INode node)
        {
            var data = new object[node.GetNumTags()];
            connection.ReadCurrentData(Tags(node), data);
            return data;
        }

        private static object[][] ReadHistorical(IConnection connection, INode node, DateTime begin, int rows)
        {
            // Each row is an array with one slot per tag; the row count decides how many steps of
            // 100 seconds from begin are read.
            object[][] data = Enumerable.Range(0, rows).Select(_ => new object[node.GetNumTags()]).ToArray();
            connection.ReadHistoricalData(Tags(node), data, begin, TimeSpan.FromSeconds(100));
            return data;
        }

        private static object[] Column(object[][] rows, int tag)
        {
            return rows.Select(row => row[tag]).ToArray();
        }

        [Fact]
        public void OpenBrowsesTheTreeWithMaxAndMinNodes()
        {
            var plant = Plant(Node("Tortill", Node("Filling", Tag("Temperature.C", -60, 70.5), Tag("Phase", -60, "fill")), Node("Baking")), Node("Bowl"));
            using var server = new PlantServer(plant, c => { c.RootNodeName = "plant"; c.Maximum = "60"; c.Minimum = "600"; });
            using var connection = new Connection(server.Name);

            INode root = connection.GetNode(0);
            Assert.Equal("plant", root.GetName());
            // Children come back sorted by name, not in the order the plant lists them.
            Assert.Equal(new[] { "Bowl", "Tortill" }, NodeNames(root));
            Assert.Equal(new[] { "Baking", "Filling" }, NodeNames(Find(root, "Tortill")));
            INode filling = Find(root, "Tortill", "Filling");
            // With Maximum 60 and Minimum 600 a node that has tags gets children MAX60 and MIN600
            // carrying the same tags; Baking has no tags and gets none.
            Assert.Equal(new[] { "MAX60", "MIN600" }, NodeNames(filling));
            foreach (INode node in new[] { filling, Find(filling, "MAX60"), Find(filling, "MIN600") })
                Assert.Equal(new[] { "Temperature.C", "Phase" }, Tags(node).Select(t => t.GetName()));
            Assert.Empty(NodeNames(Find(root, "Tortill", "Baking")));
        }

        [Fact]
        public void AnIncorrectMaximumMakesNoMaxNodes()
        {
            using var server = new PlantServer(Plant(Node("Filling", Tag("Temperature.C", -60, 70.5))), c => c.Maximum = "6x");
            using var connection = new Connection(server.Name);

            // Maximum "6x" cannot be parsed, so Filling gets no child nodes and the reason goes to
            // the log.
            Assert.Empty(NodeNames(Find(connection.GetNode(0), "Filling")));
            Assert.Contains("Incorrect Maximum setting", server.Log);
        }

        [Fact]
        public void AWrongPasswordFailsTheOpen()
        {
            using var server = new PlantServer(Plant(), c => c.Password = "wrong");

            // The plant server accepts only the password "masa", so opening with "wrong" throws
            // and logs the failure.
            Assert.ThrowsAny<Exception>(() => new Connection(server.Name));
            Assert.Contains("Initialization failed", server.Log);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ReadsCurrentData(int timeZone)
        {
            var plant = Plant(Node("Unit",
                Tag("Temp", -3000, 10.0, -400, 12.0, -50, 15.0, -20, 14.0),
                Tag("Phase", -3000, "mix", -30, "fill"),
                Tag("Old", -3000, 5.0, -1200, 7.5)));
            plant["TimeZone"] = timeZone;
            using var server = new PlantServer(plant, c => { c.Maximum = "60"; c.Minimum = "600"; });
            using var connection = new Connection(server.Name);
            INode unit = Find(connection.GetNode(0), "Unit");

            // The current value is the latest sample: Temp 14.0 at -20, Phase "fill", Old 7.5.
            // MAX60 covers samples from -60 on, 15.0 and 14.0, giving 15.0; MIN600 covers 12.0,
            // 15.0 and 14.0, giving 12.0. Strings, and Old with no sample in either window, read
            // as null. The same answers with TimeZone 1 show the offset is applied.
            Assert.Equal(new object[] { 14.0, "fill", 7.5 }, ReadCurrent(connection, unit));
            Assert.Equal(new object[] { 15.0, null, null }, ReadCurrent(connection, Find(unit, "MAX60")));
            Assert.Equal(new object[] { 12.0, null, null }, ReadCurrent(connection, Find(unit, "MIN600")));
        }

        [Fact]
        public void ReadsHistoricalDataAsTheValueInForceAtEachRow()
        {
            var plant = Plant(Node("Unit", Tag("Level", -1000, 1.0, -300, 3.0, -100, 4.0), Tag("Phase", -1000, "heat", -300, "hold", -100, "rest")));
            using var server = new PlantServer(plant);
            using var connection = new Connection(server.Name);

            object[][] rows = ReadHistorical(connection, Find(connection.GetNode(0), "Unit"), DateTime.UtcNow.AddSeconds(-450), 4);

            // Rows fall at -450, -350, -250 and -150; each takes the last sample at or before it,
            // so Level reads 1.0, 1.0, 3.0, 3.0.
            Assert.Equal(new object[] { 1.0, 1.0, 3.0, 3.0 }, Column(rows, 0));
            Assert.Equal(new object[] { "heat", "heat", "hold", "hold" }, Column(rows, 1));
        }

        [Fact]
        public void ReadsHistoricalDataWhenTheRangeHoldsOneSample()
        {
            var plant = Plant(Node("Unit", Tag("Level", -3600, 1.0, -250, 2.0), Tag("Phase", -3600, "heat", -250, "hold")));
            using var server = new PlantServer(plant);
            using var connection = new Connection(server.Name);

            object[][] rows = ReadHistorical(connection, Find(connection.GetNode(0), "Unit"), DateTime.UtcNow.AddSeconds(-400), 4);

            // Rows at -400, -300, -200 and -100 see only the -250 sample inside the range; the
            // first two still take the earlier 1.0 from -3600.
            Assert.Equal(new object[] { 1.0, 1.0, 2.0, 2.0 }, Column(rows, 0));
            Assert.Equal(new object[] { "heat", "heat", "hold", "hold" }, Column(rows, 1));
        }

        [Fact]
        public void ReadsAgainAfterTheTokenExpires()
        {
            var plant = Plant(Node("Unit", Tag("Level", -1000, 1.0, -300, 3.0, -100, 4.0)));
            plant["TokenLifetimeSeconds"] = 1;
            using var server = new PlantServer(plant);
            using var connection = new Connection(server.Name);
            INode unit = Find(connection.GetNode(0), "Unit");

            // With a one-second token lifetime this sleep outlasts the token, so the read must
            // still succeed after expiry; the second sleep repeats this for a historical read.
            Thread.Sleep(1500);
            Assert.Equal(new object[] { 4.0 }, ReadCurrent(connection, unit));
            Thread.Sleep(1500);
            Assert.Equal(new object[] { 1.0, 1.0, 3.0, 3.0 }, Column(ReadHistorical(connection, unit, DateTime.UtcNow.AddSeconds(-450), 4), 0));
        }
    }
}
