/*
 * Carries one rename as an immutable value: the parent tag, the kind of item, the old and new
 * names, and optional old and new tags. ToString gives a one-line summary that leaves out the
 * tags. ToFullString lists every property on its own line.
 */
using System;
using System.Text;

namespace VentityGlobals
{
    /// <summary>
    /// Describes a renaming operation
    /// </summary>
    public struct RenameDescriptor
    {
        public CapsuleTag ParentTag { get; private set; }
        public CommonModelStructure.ModelTreeNodeType ItemType { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }
        public CapsuleTag OldTag { get; private set; }
        public CapsuleTag NewTag { get; private set; }

        /// <summary>
        /// The call to this() zero-initialises the struct first, which lets the auto-properties be
        /// assigned inside the constructor.
        /// </summary>
        public RenameDescriptor(CapsuleTag parentTag, CommonModelStructure.ModelTreeNodeType itemType 
            , string oldName, string newName, CapsuleTag oldTag = null, CapsuleTag newTag = null)
            : this()
        {
            ParentTag = parentTag;
            ItemType = itemType;
            OldName = oldName;
            NewName = newName;
            OldTag = oldTag;
            NewTag = newTag;
        }

        public override string ToString()
        {
            return $"Rename {ItemType} \"{OldName}\" to \"{NewName}\"";
        }

        public string ToFullString()
        {
            // Tags default to null in the constructor, so this lambda prints <null> for an absent
            // tag instead of calling ToStorableString on it.
            Func<CapsuleTag, string> _safeTagToString = tag => (tag != null) ? tag.ToStorableString() : "<null>";

            StringBuilder sb = new StringBuilder();
            // Labels are padded with spaces so the equals signs line up in the output.
            sb.AppendLine("RenameDescriptor {");
            sb.AppendLine("  ParentTag = " + _safeTagToString(ParentTag));
            sb.AppendLine("   ItemType = " + ItemType);
            sb.AppendLine("    OldName = " + OldName);
            sb.AppendLine("    NewName = " + NewName);
            sb.AppendLine("     OldTag = " + _safeTagToString(OldTag));
            sb.AppendLine("     NewTag = " + _safeTagToString(NewTag));
            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
