using Interop.AnyModalCaptureCLR;
using System.Linq;

namespace ApplicationControl.Core.CDS
{
  public static class CdsExtensions
  {
    /// <summary>
    /// Step 2 of how to determine the Author that should be saved with notes 
    /// Handles the logic of how to extract the author id from the CDS
    /// </summary>
    /// <param name="account"></param>
    /// <returns>the authorOid (or null)</returns>
    public static IObjectId GetAuthorOid(this IUserAccount account)
    {
      // do we even have preferences?
      if (account.preferences == null)
      {
        return null;
      }

      // is there preference that we want?
      var cdsProperty = account.preferences.Where(preference => preference != null).Where(preference => preference.name.Equals("CDS_KEY_USRMAPPING")).FirstOrDefault();

      if (cdsProperty == null)
      {
        return null;
      }

      // we have to handle the case where the property is an objectid
      // good job cds
      if (cdsProperty.type == CdsPropertyTypes.STRING)
      {
        if (string.IsNullOrEmpty(cdsProperty?.value))
        {
          return null;
        }

        var stringObjectId = cdsProperty.value;

        // A string value may carry a prefix before the "2.16" part. The prefix is passed as the
        // second construct argument and the rest as the first.
        if (!stringObjectId.StartsWith("2.16"))
        {
          var indexOf = stringObjectId.IndexOf("2.16");

          if (indexOf == -1)
          {
            return null;
          }

          var oid = stringObjectId.Substring(indexOf);
          var nid = stringObjectId.Substring(0, indexOf);

          return ObjectId.construct(oid, nid);
        }

        return ObjectId.construct(stringObjectId);
      }

      // A property that is not a string is read directly as an object id.
      return cdsProperty.getObjectIdValue();
    }


    /// <summary>
    /// Copies the alias, content, externalId, name and objectId fields into a new author profile.
    /// </summary>
    public static IAuthorProfile Convert(this IPartitionValue value)
    {
      var authorProfile = AuthorProfile.construct();

      authorProfile.alias = value.alias;
      authorProfile.content = value.content;
      authorProfile.externalId = value.externalId;
      authorProfile.name = value.name;
      authorProfile.objectId = value.objectId;

      return authorProfile;
    }
  }
}
