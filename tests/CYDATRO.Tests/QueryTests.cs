/*
 * Checks read-only LISP queries on a fresh TestProject, comparing the printed LISP values.
 */
using Xunit;

namespace CYDATRO.Tests
{
    // Queries the LISP side makes while drawing.
    public class QueryTests
    {
        [Fact]
        public void LineQueriesAnswerFromTheLineDatabase()
        {
            using (var p = new TestProject())
            {
                // ШС1.1 has 3 reserve addresses and ЛО1 has none; the user name comes back as the
                // quoted string КЛ1.
                var res = p.Run("(GetReserveAddressCnt \"ШС1.1\")\n(GetReserveAddressCnt \"ЛО1\")\n(GetUserLsName \"ШС1.1\")\n");
                Assert.Equal("3\n0\n\"КЛ1\"\n", res);
            }
        }

        [Fact]
        public void SegmentsBetweenBlocksAreTheCablesFromAPointToTheNextDevices()
        {
            using (var p = new TestProject())
            {
                // Starting from cable c2 between (15 0 0) and (20 0 0), the answer lists c4 and
                // then c2, joined by "||".
                var res = p.Run($"(GetLsSegmentsBetweenBlocks \"{p.H["c2"]}##ШС1.1\" '(15 0 0) '(20 0 0))\n");
                Assert.Equal($"\"{p.H["c4"]}||{p.H["c2"]}\"\n", res);
            }
        }

        [Fact]
        public void InsertionPointsOfTheLinesDevicesTeleportsAndBoxesOfTheDrawing()
        {
            using (var p = new TestProject())
            {
                var res = p.Run($"(GetLsEquipInsPoints \"{p.H["c1"]}\")\n(GetTelepInsPoints)\n(GetBoxInsPoints)\n");
                Assert.Equal("((0.0 0.0 0.0) (10.0 0.0 0.0) (20.0 0.0 0.0))\n((30.0 0.0 0.0))\n((15.0 5.0 0.0))\n", res);
            }
        }
    }
}
