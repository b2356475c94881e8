/*
 * Holds a building name, a typical-area name and a floor number, with a "building#area#floor" text
 * form that ToString writes and the string constructor parses back.
 */
namespace ModulesLibrary
{
    public class BuildingLocation
    {
        public static string OutsideBuilding = "Вне здания";
        public string BuildingName { get; }
        public string TypicalAreaName { get; }
        public int FloorNum { get; set; }

        public BuildingLocation(BuildingLocation location)
        {
            BuildingName = location.BuildingName;
            TypicalAreaName = location.TypicalAreaName;
            FloorNum = location.FloorNum;
        }

        /// <summary>
        /// A call with a single string argument binds to the parsing constructor instead, because
        /// C# prefers the overload that needs no default arguments.
        /// </summary>
        public BuildingLocation(string buildingName = "Вне здания", string typicalAreaName = "", int floorNum = -100)
        {
            BuildingName = buildingName;
            TypicalAreaName = typicalAreaName;
            FloorNum = floorNum;
        }

        public BuildingLocation(string location)
        {
            // Example: "A#5" sets both names to A and floor 5, while "A#B#3" gives building A,
            // area B and floor 3. Any other part count leaves the properties unset, and int.Parse
            // throws if the floor part is not an integer.
            string[] buidFloor = location.Split('#');
            if (buidFloor.Length == 2)
            {
                BuildingName = buidFloor[0];
                TypicalAreaName = buidFloor[0];
                FloorNum = int.Parse(buidFloor[1]);
            }
            else if (buidFloor.Length == 3)
            {
                BuildingName = buidFloor[0];
                TypicalAreaName = buidFloor[1];
                FloorNum = int.Parse(buidFloor[2]);
            }
        }

        public override string ToString()
        {
            return $"{BuildingName}#{TypicalAreaName}#{FloorNum}";
        }

        public override bool Equals(object obj)
        {
            BuildingLocation location = obj as BuildingLocation;
            if (location == null) return false;

            // The area name is ignored and building names compare case-insensitively; GetHashCode
            // hashes the same two fields, so equal objects hash alike.
            return FloorNum == location.FloorNum
                    && BuildingName.ToLower() == location.BuildingName.ToLower();
        }

        public override int GetHashCode()
        {
            return FloorNum.GetHashCode()
                   ^ BuildingName.ToLower().GetHashCode();
        }
    }
}
