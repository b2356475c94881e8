/*
 * Flag and plain enums for implicit use, collection access and assertion conditions. A combined
 * flag value is the bitwise OR of single flags.
 */
using System;

namespace ModulesLibrary.Annotations
{
   [Flags]
   public enum ImplicitUseKindFlags
   {
      /// <summary>
      /// 7 is Access | Assign | InstantiatedWithFixedConstructorSignature (1 + 2 + 4), so it leaves
      /// out the 8 flag.
      /// </summary>
      Default = 7,
      Access = 1,
      Assign = 2,
      InstantiatedWithFixedConstructorSignature = 4,
      InstantiatedNoFixedConstructorSignature = 8,
   }

   [Flags]
   public enum ImplicitUseTargetFlags
   {
      Default = 1,
      Itself = 1,
      Members = 2,
      /// <summary>
      /// 3 is Itself | Members.
      /// </summary>
      WithMembers = 3,
   }

   [Flags]
   public enum CollectionAccessType
   {
      None = 0,
      Read = 1,
      ModifyExistingContent = 2,
      /// <summary>
      /// 6 sets ModifyExistingContent (2) plus bit 4, which has no name of its own.
      /// </summary>
      UpdatedContent = 6
   }

   public enum AssertionConditionType
   {
      IS_TRUE = 0,
      IS_FALSE = 1,
      IS_NULL = 2,
      IS_NOT_NULL = 3,
   }
}
