/*
 * Loads one shared contacts asset through Addressables and hands it to callers, each identified by
 * a locker object. GetContainer registers the locker and returns the cached result if an earlier
 * load succeeded; otherwise it finds the asset's location by key and loads it, blocking until both
 * steps finish. ReleaseContainer removes the locker and frees the handle once no locker remains.
 * Contacts are looked up by ID, and their display names come from the "IHH-Phone" localization
 * table.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ProjectsFeatures.IHH
{
    [CreateAssetMenu(menuName = "Features/IHH/Phone Contacts", fileName = "PhoneContacts")]
    internal class IHHPhoneContactsContainer : ScriptableObject
    {
        public Contact[] Contacts;

        /// <summary>
        /// Linear search that returns the first contact whose ID matches exactly, or null when none
        /// does.
        /// </summary>
        public Contact this[string contactId] => System.Array.Find(Contacts, contact => contact.ID == contactId);


        private const string CONTACTS_CONTAINER_KEY = "ihh-phone/contacts";

        /// <summary>
        /// Lockers are reference-counted by identity. A locker added twice is stored once, so a
        /// single release removes it.
        /// </summary>
        private static System.Collections
            .Generic.List<object> _lockers = new System.Collections.Generic.List<object>();
        private static AsyncOperationHandle<IHHPhoneContactsContainer> _containerHandler;



        public static IHHPhoneContactsContainer GetContainer(object locker)
        {
            if (!_lockers.Contains(locker))
            {
                _lockers.Add(locker);
            }
            
            // Reuses the handle only after a finished, successful load; an invalid or failed
            // handle triggers a fresh load.
            if(_containerHandler.IsValid() && _containerHandler.Status == AsyncOperationStatus.Succeeded)
            {
                return _containerHandler.Result;
            }

            // WaitForCompletion makes both steps synchronous, so the caller gets the asset on
            // return. FirstOrDefault uses the first location found for the key.
            var findHandler = Addressables.LoadResourceLocationsAsync(CONTACTS_CONTAINER_KEY);
            findHandler.WaitForCompletion();

            _containerHandler = Addressables.LoadAssetAsync<IHHPhoneContactsContainer>(findHandler.Result.FirstOrDefault());

            _containerHandler.WaitForCompletion();

            return _containerHandler.Result;
        }


        public static void ReleaseContainer(object locker)
        {
            if (_lockers.Contains(locker))
            {
                _lockers.Remove(locker);
            }

            // Other lockers still hold the asset, so the handle stays loaded until the last one
            // releases.
            if (_lockers.Count != 0)
            {
                return;
            }

            Addressables.Release(_containerHandler);
        }


        public static string GetLocalizedName(string contactId)
        {
            return LocalizationController.GetLocalizedString("IHH-Phone", contactId);
        }


        [System.Serializable]
        public sealed class Contact
        {
            public string ID;
            public Sprite Icon;


            public string GetLocalizedName() => IHHPhoneContactsContainer.GetLocalizedName(ID);
        }
    }
}
