using ModulesLibrary.Items.Equip;
using System.Collections.Generic;
using N = ModulesLibrary.Names.GlobalNames;

namespace ModulesLibrary.Interfaces
{
   /// <summary>
   /// Connectible items that also expose ports, with an optional watch-group argument, and accept
   /// port-to-line name assignments.
   /// </summary>
   public interface IPortConnectible : IConnectible
   {
      List<Port> GetPorts(bool isWatchGroup = false);
      void SetLsOnPort(Dictionary<string, string> portLsInfo, bool isRepeate = true);
   }
}
