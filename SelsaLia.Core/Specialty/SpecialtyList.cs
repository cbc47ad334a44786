/*
 * Builds the read-only list of specialties that the recognizer factory reports for the generic
 * application name, sorted by Name. For each id it looks up an en-US display name, falling back to
 * the id itself. It also adds a fixed alternative name for three ids and looks up a domain id. A
 * specialty whose lookups throw, including one with no domain, is logged and left out instead of
 * failing the whole list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using ApplicationInterfaceLib.Core;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Specialty
{
    public static class SpecialtyList
    {
        public const string GenericApplicationName = "SelsaLia";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static ReadOnlyCollection<Specialty> Get(IAsyncRecognizerFactory recognizerFactory, IStorageManager storageManager)
        {
            var names = recognizerFactory.getSpecialtyNamesWithLocale(storageManager, null, GenericApplicationName, string.Empty);
            List<Specialty> specialties = new List<Specialty>();

            foreach (string specialtyId in names)
            {
                try
                {
                    string specialtyId_str = specialtyId;

                    var displayName = GetDisplayName(recognizerFactory, storageManager, specialtyId_str);

                    var alternativeDisplayName = GetAlternativeDisplayName(specialtyId_str);

                    var domainId = GetDomainId(recognizerFactory, storageManager, specialtyId_str);

                    var specialty = new Specialty(specialtyId_str, domainId, displayName, alternativeDisplayName);

                    specialties.Add(specialty);
                }
                catch (Exception ex)
                {
                    // One broken specialty is skipped, so the returned list can be shorter than
                    // the reported names.
                    _log.Warn("Failed to init for specialty " + specialtyId, ex);
                }
            }

            // OrderBy is a stable sort using the default string comparer, so specialties with
            // equal names keep the factory's order.
            specialties = specialties.OrderBy(s => s.Name).ToList();

            return specialties.AsReadOnly();
        }

        private static string GetDomainId(IAsyncRecognizerFactory recognizerFactory, IStorageManager storageManager, string specialtyId)
        {
            var domainId = recognizerFactory.getSpecialtyDomainWithLocale(storageManager, null, specialtyId, string.Empty);
            if (!string.IsNullOrEmpty(domainId))
            {
                return domainId;
            }

            // A null or empty domain makes the specialty count as nonexistent. Get catches this
            // exception and drops the entry.
            throw new ArgumentException("specialtyId", "Specialty does not exist for id=" + specialtyId);
        }

        private static string GetDisplayName(IAsyncRecognizerFactory recognizerFactory, IStorageManager storageManager, string specialtyId)
        {
            // The display name is always requested for en-US, whatever locale the user has.
            string displayName = recognizerFactory.getSpecialtyDisplayName(storageManager, null, specialtyId, "en-US");

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            _log.Error("Unable to get display name for specialty id:[" + specialtyId + "]");
            // Falling back to the id keeps the specialty in the list under its raw id, for example
            // "EarNoseThroat".
            return specialtyId;
        }

        private static string GetAlternativeDisplayName(string specialtyId)
        {
            if (specialtyId == "EarNoseThroat")
            {
                return "Otolaryngology";
            }

            if (specialtyId == "PhysicalMedicineRehabilitation")
            {
                return "Physiatry";
            }

            if (specialtyId == "ClinicalAdministration")
            {
                return "General dictation";
            }

            // Ids without an alternative name get an empty string, not null.
            return string.Empty;
        }
    }
}
