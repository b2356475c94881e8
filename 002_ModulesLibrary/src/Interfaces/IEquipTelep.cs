namespace ModulesLibrary.Interfaces
{
   /// <summary>
   /// Equipment that also acts as a teleport: devices sharing a TelepId (a radio group such as a
   /// Krk, Mrk or Msr master with its slaves) are joined as one point of the line, through their
   /// Groupmate list and connection points.
   /// </summary>
   public interface IEquipTelep : ITeleport
   {
   }
}
