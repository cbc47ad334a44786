/*
 * Holds the user part of the application state as six nullable strings and a dictionary for
 * properties without a field. Clone, Equals and ContainsMeaningfulData each walk the same fields
 * and hand the dictionary work to TargetApplicationState's shared helpers, so a new field must be
 * added to all three.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// Exposed to COM, so script hosts can read and set these properties directly.
    /// </summary>
    [ComVisible(true)]
    public class User
    {
        public string Name { get; set; } = null;
        public string ID { get; set; } = null;
        public string OID { get; set; } = null;
        public string Module { get; set; } = null;
        public string WorkType { get; set; } = null;
        public string Mode { get; set; } = null;
        /// <summary>
        /// The property is get-only with no constructor, so this dictionary instance lives as long
        /// as the User. Callers add entries to it rather than assigning a new one.
        /// </summary>
        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <returns> Indicates if there are meaningful parameters in the instance</returns>
        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// Creates a copy of current instance
        /// </summary>
        /// <returns>The copied version.</returns>
        public User Clone()
        {
            var user = new User();
            user.Name = this.Name;
            user.ID = this.ID;
            user.OID = this.OID;
            user.Module = this.Module;
            user.WorkType = this.WorkType;
            user.Mode = this.Mode;

            // Entries are copied into the clone's own dictionary, so later key changes on either
            // instance do not reach the other.
            foreach (var additionalProperty in this.AdditionalProperties)
            {
                user.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return user;
        }

        public override bool Equals(object obj)
        {
            // A reference check through object, which returns true at once for self-comparison.
            if (obj == this)
            {
                return true;
            }

            var user = obj as User;
            if (user == null)
            {
                return false;
            }

            // String comparisons are ordinal and case-sensitive, and null differs from "" here
            // even though neither counts as data.
            if (Name != user.Name)
            {
                return false;
            }

            if (ID != user.ID)
            {
                return false;
            }

            if (OID != user.OID)
            {
                return false;
            }

            if (Module != user.Module)
            {
                return false;
            }

            if (WorkType != user.WorkType)
            {
                return false;
            }

            if (Mode != user.Mode)
            {
                return false;
            }

            // Reached only after all six strings match. Both dictionaries must then hold identical
            // key/value pairs in each direction.
            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, user.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(User user)
        {
            // A null user means no data rather than an exception.
            if (user == null)
            {
                return false;
            }

            // Name, ID, OID, Module, WorkType and Mode are tested in that order, and any non-empty
            // string returns true. For example, a user with only Mode = "x" set still counts as
            // holding data.
            if (!string.IsNullOrEmpty(user.Name))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(user.ID))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(user.OID))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(user.Module))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(user.WorkType))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(user.Mode))
            {
                return true;
            }

            // Any entry at all counts, because the helper checks only that the dictionary is not
            // null and not empty.
            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(user.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
