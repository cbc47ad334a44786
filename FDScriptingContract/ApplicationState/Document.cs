/*
 * Holds the document part of the application state as flat settable fields plus a string
 * dictionary for properties that have no field of their own. Clone copies every field and entry
 * into a new instance. Equals compares the fields one by one and then passes both dictionaries to
 * TargetApplicationState.AreAdditionalPropertiesEqual. ContainsMeaningfulData reports whether any
 * field holds data and leaves the dictionary test to
 * TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData. A new field has to be added
 * to all three methods before it is copied, compared and counted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class Document
    {
        /// <summary>
        /// Both flags start false, so only a true value makes ContainsMeaningfulData count the
        /// instance as holding data.
        /// </summary>
        public bool IDASEnabled { get; set; } = false;
        public bool InDocSES { get; set; } = false;
        public string Name { get; set; } = null;
        public string CallingApplication { get; set; } = null;
        public string Type { get; set; } = null;
        public string AppSection { get; set; } = null;
        /// <summary>
        /// OperationID and ApplicationIndex start at 0, and ContainsMeaningfulData counts only
        /// values above 0. An index of -1 is therefore treated like an unset one, while Equals
        /// still tells -1 and 0 apart.
        /// </summary>
        public int OperationID { get; set; } = 0;
        public int ApplicationIndex { get; set; } = 0;
        /// <summary>
        /// The property is get-only and the class has no constructor, so the dictionary instance is
        /// never replaced. Callers fill it in place.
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
        public Document Clone()
        {
            var document = new Document();
            document.IDASEnabled = this.IDASEnabled;
            document.InDocSES = this.InDocSES;
            document.Name = this.Name;
            document.CallingApplication = this.CallingApplication;
            document.Type = this.Type;
            document.AppSection = this.AppSection;
            document.OperationID = this.OperationID;
            document.ApplicationIndex = this.ApplicationIndex;

            // Entries go one by one into the clone's own dictionary, so adding or removing keys on
            // the copy leaves this instance's dictionary unchanged.
            foreach (var additionalProperty in this.AdditionalProperties)
            {
                document.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return document;
        }

        public override bool Equals(object obj)
        {
            // obj is typed as object, so == here checks references and returns at once when an
            // instance is compared with itself.
            if (obj == this)
            {
                return true;
            }

            // as yields null both for null and for any object that is not a Document, and both
            // cases return false below.
            var document = obj as Document;
            if (document == null)
            {
                return false;
            }

            if (IDASEnabled != document.IDASEnabled)
            {
                return false;
            }

            if (InDocSES != document.InDocSES)
            {
                return false;
            }

            // String != compares values ordinally and case-sensitively, so "Note" and "note"
            // differ. null and "" also differ here, although ContainsMeaningfulData treats both as
            // no data.
            if (Name != document.Name)
            {
                return false;
            }

            if (CallingApplication != document.CallingApplication)
            {
                return false;
            }

            if (Type != document.Type)
            {
                return false;
            }

            if (AppSection != document.AppSection)
            {
                return false;
            }

            if (OperationID != document.OperationID)
            {
                return false;
            }

            if (ApplicationIndex != document.ApplicationIndex)
            {
                return false;
            }

            // This runs only after every scalar field has matched. The two dictionaries must then
            // hold the same keys with equal values, checked in both directions.
            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, document.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(Document document)
        {
            // Checks run in field order and return on the first one that finds data, so the later
            // checks are skipped once one succeeds.
            if (document == null)
            {
                return false;
            }

            if (document.IDASEnabled)
            {
                return true;
            }

            if (document.InDocSES)
            {
                return true;
            }

            // IsNullOrEmpty treats null and "" alike, but a whitespace name such as " " still
            // counts as data.
            if (!string.IsNullOrEmpty(document.Name))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(document.CallingApplication))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(document.Type))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(document.AppSection))
            {
                return true;
            }

            // For example, OperationID = 5 returns true here, while OperationID = -3 falls through
            // to the next check.
            if (document.OperationID > 0)
            {
                return true;
            }

            if (document.ApplicationIndex > 0)
            {
                return true;
            }

            // A single entry counts whatever its value, because the helper checks only that the
            // dictionary is not null and has at least one entry.
            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(document.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
