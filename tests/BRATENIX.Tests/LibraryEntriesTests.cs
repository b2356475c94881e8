using ModulesLibrary.Names;
using TestShared;
using Xunit;

namespace BRATENIX.Tests
{
    // The shipped library's radio expanders (KRK-01 master, KRK-02 slave) on a new project: inserted as the LISP
    // program records them (USERS3 "radio1", USERS4 the catalogue's fields ending with the master flag, USERI5 the
    // group), then (GetCurrentGroupCnt "1") counts the slaves of the group; none while a master is inserted (USERI2 1).
    public class LibraryEntriesTests
    {
        private sealed class Project : ProjectFolder
        {
            public readonly Drawing Dwg = new Drawing { Time = 100, Step = 1 };

            public Project() : base(TempRoot("bratenix-krk")) { }

            public void Open()
            {
                Dwg.Save(DwgPath);
                StartHost();
                Host.Run("OPEN\n" + DwgPath + "\n");
            }
        }

        [Fact]
        public void GroupCountIsTheSlavesOfTheCurrentGroup()
        {
            using (var p = new Project())
            {
                var blocks = new[] { ("KRK-01", "x.y.z.1", "", "address", "True"), ("KRK-02", "РР1.1", "РР1.", "noaddress", "False"), ("KRK-02", "РР1.2", "РР1.", "noaddress", "False") };
                var handles = System.Array.ConvertAll(blocks, b => p.Dwg.Insert("RC-UGO-" + b.Item1, 10, 10).Split('#'));
                p.Open();
                for (int i = 0; i < blocks.Length; i++)
                {
                    var (article, positName, prefix, positType, master) = blocks[i];
                    p.SetVars("USERS3", "radio1", "USERI5", "1", "USERS2", positName, "USERS4",
                        $"2.5###2.3###{article}###{prefix}###{GlobalNames.EquipLibFilePath}###{positType}###{positName}###False###{master}");
                    Assert.Equal("1\n", p.Host.Run($"(AddToDbProject \"a###b###{handles[i][0]}###{handles[i][1]}###c\")\n"));
                }
                p.SetVars("USERI5", "1", "USERI2", "0");
                Assert.Equal("2\n", p.Host.Run("(GetCurrentGroupCnt \"1\")\n"));
                p.SetVars("USERI2", "1");
                Assert.Equal("0\n", p.Host.Run("(GetCurrentGroupCnt \"1\")\n"));
            }
        }
    }
}
