namespace ModulesLibrary.Interfaces
{
   /// <summary>
   /// Contract for items that carry a settable master flag.
   /// </summary>
   public interface IMasterable
   {
      bool IsMaster { get; set; }
   }

}
