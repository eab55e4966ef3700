/*
 * Loads one solution's settings from two XML nodes and from stored business entities, exposes them
 * as editable properties, and writes them back. LoadSettings clears all prior state, builds the
 * configuration from its node and decrypts it with a key derived from its ID, builds the settings,
 * then finds the solution entity and the internal and external access controller entities by
 * solution name and counts each controller's users. Most properties read and write straight into
 * these loaded objects, so LoadSettings must run before them. StoreSettings then re-encrypts the
 * configuration, syncs the XML nodes and saves the entities.
 */
using System;
using System.Xml;

namespace Silver.Application
{
  public class ConfigurationSettingsFacade
  {
    /// <summary>
    /// Shared by every controller this class creates and by the user counting, so all lookups and
    /// updates go through the same facade.
    /// </summary>
    private Silver.BusinessControllers.AccessControllerNewFacade accessControllerFacade = null;
    private string applicationDirectory = null;

    /// <summary>
    /// Null until LoadSettings succeeds; StoreSettings skips any of these objects that is still
    /// null.
    /// </summary>
    private Silver.Configuration.SilverSolutionConfiguration silverSolutionConfiguration = null;
    private Silver.Configuration.SilverSolutionSettings silverSolutionSettings = null;

    /// <summary>
    /// The solution entity is matched by the settings' solution name; the two controller entities
    /// stay null when no controller of that type is found.
    /// </summary>
    private Silver.BusinessEntities.SilverBusinessEntity solutionEntity = null;
    private Silver.BusinessEntities.SilverBusinessEntity internalAccessControllerEntity = null;
    private Silver.BusinessEntities.SilverBusinessEntity externalAccessControllerEntity = null;
    private Silver.BusinessControllers.SilverSolutionProxy solutionProxy = null;

    /// <summary>
    /// Filled at the end of LoadSettings; each stays 0 when its controller entity is absent.
    /// </summary>
    int internalSilverUserCount = 0;
    int externalSilverUserCount = 0;

    /// <summary>
    /// Only stores its arguments; nothing is loaded until LoadSettings is called.
    /// </summary>
    public ConfigurationSettingsFacade(Silver.BusinessControllers.AccessControllerNewFacade accessControllerFacade, string applicationDirectory) 
    {
      this.accessControllerFacade = accessControllerFacade;
      this.applicationDirectory = applicationDirectory;
    }

    /// <summary>
    /// Rebuilds all state from the given nodes. The settings node must be parsed before the entity
    /// lookups, because both searches use its solution name.
    /// </summary>
    public void LoadSettings(XmlNode nodSilverSolutionSettings, XmlNode nodSilverSolutionConfiguration)
    {
      // Reset first, so that a failed load, or a new load that finds no controller of some type,
      // doesn't leave values from an earlier call in place.
      silverSolutionConfiguration = null;
      silverSolutionSettings = null;
      
      solutionEntity = null;
      internalAccessControllerEntity = null;
      externalAccessControllerEntity = null;

      internalSilverUserCount = 0;
      externalSilverUserCount = 0;

      silverSolutionConfiguration = new Silver.Configuration.SilverSolutionConfiguration(nodSilverSolutionConfiguration, applicationDirectory);
      // The key comes from GenerateKey on the configuration's own ID, the same derivation
      // StoreSettings uses for encryption, so a load then store round trip uses matching keys.
      silverSolutionConfiguration.Decrypt(new Silver.Security.Decryptor(GenerateKey(silverSolutionConfiguration.ID)));

      silverSolutionSettings = new Silver.Configuration.SilverSolutionSettings(nodSilverSolutionSettings);

      Silver.BusinessControllers.SilverSolutionController solutionController = new Silver.BusinessControllers.SilverSolutionController(this.accessControllerFacade);
      this.solutionEntity = solutionController.SearchEntity(silverSolutionSettings.SolutionName);
      this.solutionProxy = new Silver.BusinessControllers.SilverSolutionProxy(this.solutionEntity);

      Silver.BusinessControllers.SilverAccessControllerController accessControllerController = new Silver.BusinessControllers.SilverAccessControllerController(this.accessControllerFacade);
      Silver.BusinessEntities.SilverBusinessEntityList beList = accessControllerController.SearchEntities(silverSolutionSettings.SolutionName);
      // Entities whose type is neither internal nor external are ignored; if several share a type,
      // the last one in the list is kept.
      foreach (Silver.BusinessEntities.SilverBusinessEntity accessControllerEntity in beList)
      {
        string accessControllerType = accessControllerEntity.Data.Properties.Find(p => p.Mapping.PropertyName == Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).ValueToString;
        if (accessControllerType == Silver.BusinessControllers.AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER)
        {
          this.internalAccessControllerEntity = accessControllerEntity;
        }
        if (accessControllerType == Silver.BusinessControllers.AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
        {
          this.externalAccessControllerEntity = accessControllerEntity;
        }
      }

      // Counting runs after the loop so it uses the final picks; a null entity gives 0 without
      // calling the facade.
      this.internalSilverUserCount = CountSilverUsersPerAccessControllerID(this.internalAccessControllerEntity);
      this.externalSilverUserCount = CountSilverUsersPerAccessControllerID(this.externalAccessControllerEntity);
    }

    /// <summary>
    /// Writes the loaded state into the given nodes and back to storage. docApplication is only
    /// used to create new attributes and elements. Each part is skipped when its object is null, so
    /// calling this before LoadSettings changes nothing.
    /// </summary>
    public void StoreSettings(XmlNode nodSilverSolutionSettings, XmlNode nodSilverSolutionConfiguration, XmlDocument docApplication)
    {
      if (silverSolutionConfiguration != null)
      {
        // The configuration is encrypted with an Encryptor keyed exactly as the Decryptor in
        // LoadSettings, before its values are copied into the node.
        silverSolutionConfiguration.Encrypt(new Silver.Security.Encryptor(GenerateKey(silverSolutionConfiguration.ID)));
        // The version attribute is read only as the anchor, so a newly created theme attribute is
        // inserted right after it.
        XmlAttribute version = nodSilverSolutionConfiguration.Attributes["version"];
        XmlAttribute theme = nodSilverSolutionConfiguration.Attributes["silverTheme"];
        // A non-empty theme name creates or updates the silverTheme attribute; an empty one
        // removes the attribute if present.
        if (SilverTheme.Length > 0)
        {
          if (theme == null) 
          {
            theme = docApplication.CreateAttribute("silverTheme");
            nodSilverSolutionConfiguration.Attributes.InsertAfter(theme, version);
          }

          theme.Value = SilverTheme;
        }
        else
        {
          if (theme != null)
          {
            nodSilverSolutionConfiguration.Attributes.Remove(theme);
          }
        }
                

        // This element is required: SelectSingleNode returns null when it is missing, and the
        // InnerText assignment would then throw. It is also the anchor for a new translations
        // identifier element.
        XmlNode nodSilverBusinessControllersConfigurationFile = nodSilverSolutionConfiguration.SelectSingleNode("SilverBusinessControllerConfigurationFile");
        nodSilverBusinessControllersConfigurationFile.InnerText = silverSolutionConfiguration.BusinessControllersConfigurationFile;

        // The translations identifier element is optional: it is updated when both element and
        // value exist, removed when the value is empty, created when only the value exists, and
        // left absent when neither does.
        XmlNode nodSilverTranslationsIdentifier = nodSilverSolutionConfiguration.SelectSingleNode("SilverTranslationsIdentifier");
        if (nodSilverTranslationsIdentifier != null)
        {
          if (silverSolutionConfiguration.SilverTranslationsIdentifier.Length > 0)
          {
            nodSilverTranslationsIdentifier.InnerText = silverSolutionConfiguration.SilverTranslationsIdentifier;
          }
          else
          {
            nodSilverSolutionConfiguration.RemoveChild(nodSilverTranslationsIdentifier);
          }
        }
        else
        {
          if (silverSolutionConfiguration.SilverTranslationsIdentifier.Length > 0)
          {
            nodSilverTranslationsIdentifier = docApplication.CreateElement("SilverTranslationsIdentifier");
            nodSilverTranslationsIdentifier.InnerText = silverSolutionConfiguration.SilverTranslationsIdentifier;
            // Placed directly after the controller configuration file element, so the element
            // order stays stable.
            nodSilverSolutionConfiguration.InsertAfter(nodSilverTranslationsIdentifier, nodSilverBusinessControllersConfigurationFile);
          }
        }

        // Also required, and serves as the anchor for a newly created user management element.
        XmlNode nodSilverTranslationsDatabase = nodSilverSolutionConfiguration.SelectSingleNode("SilverTranslationsDatabase");
        nodSilverTranslationsDatabase.InnerText = silverSolutionConfiguration.SilverTranslationsDatabase;

        XmlNode nodSilverUserManagement = nodSilverSolutionConfiguration.SelectSingleNode("SilverUserManagement");
        // A missing user management element is built from the current values; an existing one is
        // updated in place.
        if (nodSilverUserManagement == null)
        {
          nodSilverUserManagement = silverSolutionConfiguration.SolutionUserManagement.CreateNode(docApplication);
          nodSilverSolutionConfiguration.InsertAfter(nodSilverUserManagement, nodSilverTranslationsDatabase);
        }
        else
        {
          silverSolutionConfiguration.SolutionUserManagement.UpdateNode(nodSilverUserManagement);
        }
      }

      if (silverSolutionSettings != null)
      {
        SilverSolutionSettings.UpdateNode(nodSilverSolutionSettings);
      }

      // Each entity is saved through a fresh controller on the shared facade. Its Data holds
      // whatever the property setters changed since LoadSettings.
      if (solutionEntity != null)
      {
        Silver.BusinessControllers.SilverSolutionController solutionController = new Silver.BusinessControllers.SilverSolutionController(this.accessControllerFacade);
        solutionController.UpdateEntity(solutionEntity.Data);
      }
      if (internalAccessControllerEntity != null)
      {
        Silver.BusinessControllers.SilverAccessControllerController accessControllerController = new Silver.BusinessControllers.SilverAccessControllerController(this.accessControllerFacade);
        accessControllerController.UpdateEntity(internalAccessControllerEntity.Data);
      }
      if (externalAccessControllerEntity != null)
      {
        Silver.BusinessControllers.SilverAccessControllerController accessControllerController = new Silver.BusinessControllers.SilverAccessControllerController(this.accessControllerFacade);
        accessControllerController.UpdateEntity(externalAccessControllerEntity.Data);
      }
    }

    public Silver.Configuration.SilverSolutionConfiguration SilverSolutionConfiguration
    {
      get
      {
        return silverSolutionConfiguration;
      }
    }

    public Silver.Configuration.SilverSolutionSettings SilverSolutionSettings
    {
      get 
      {
        return silverSolutionSettings;
      }
    }

    public int InternalSilverUserCount
    {
      get
      {
        return internalSilverUserCount;
      }
    }

    public int ExternalSilverUserCount
    {
      get
      {
        return externalSilverUserCount;
      }
    }

    /// <summary>
    /// Unlike GetPropertyValue, this has no null guard, so every solution property throws if no
    /// solution entity was loaded.
    /// </summary>
    private Silver.BusinessEntities.BusinessEntityProperty SolutionProperty(string propertyName)
    {
      return solutionEntity.Data.Property(propertyName);
    }
 
    public string Description
    {
      get
      {
        return SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DESCRIPTION).ValueToString;
      }
      set
      {
        SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DESCRIPTION).Value = value;
      }
    }

    public string Domain
    {
      get
      {
        return SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DOMAIN).ValueToString;
      }
      set
      {
        SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_DOMAIN).Value = value;
      }
    }

    public string SubDomain
    {
      get
      {
        return SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SUBDOMAIN).ValueToString;
      }
      set
      {
        SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SUBDOMAIN).Value = value;
      }
    }

    public string IPAddress
    {
      get
      {
        return SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_IPADDRESS).ValueToString;
      }
      set
      {
        SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_IPADDRESS).Value = value;
      }
    }

    /// <summary>
    /// The stored value counts as true only when it equals the mapping's boolean true value,
    /// ignoring case. For example, with a true value of "Y", a stored "y" gives true, while "N" or
    /// "" gives false. The setter writes the mapping's own true or false value back.
    /// </summary>
    public bool SecureConnection
    {
      get
      {
        Silver.BusinessEntities.BusinessEntityProperty bep = SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SECURECONNECTION);
        return bep.ValueToString.ToLower() == bep.Mapping.Base.BooleanTrueValue.ToLower();
      }
      set
      {
        Silver.BusinessEntities.BusinessEntityProperty bep = SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SECURECONNECTION);
        bep.Value = value ? bep.Mapping.Base.BooleanTrueValue : bep.Mapping.Base.BooleanFalseValue;
      }
    }
 
    /// <summary>
    /// Convert.ToInt32 works on the raw value: a null value gives 0, and a non-numeric string
    /// throws a FormatException.
    /// </summary>
    public int MinPasswordLength
    {
      get
      {
        return Convert.ToInt32(SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_MINPASSWORDLENGTH).Value);
      }
      set
      {
        SolutionProperty(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_MINPASSWORDLENGTH).Value = value;
      }
    }
 
    /// <summary>
    /// The three file properties and DefaultController pass through to the settings object and are
    /// written back by its UpdateNode in StoreSettings.
    /// </summary>
    public string SolutionFile
    {
      get
      {
        return silverSolutionSettings.SolutionFileName;
      }
      set
      {
        silverSolutionSettings.SolutionFileName = value;
      }
    }
 
    public string BuildingFile
    {
      get
      {
        return silverSolutionSettings.BuildingFile;
      }
      set
      {
        silverSolutionSettings.BuildingFile = value;
      }
    }

    public string CirclesMenuFile
    {
      get
      {
        return silverSolutionSettings.CircleMenuFile;
      }
      set
      {
        silverSolutionSettings.CircleMenuFile = value;
      }
    }

    
    /// <summary>
    /// StoreSettings reads this to decide whether the silverTheme attribute is written or removed,
    /// so setting it to an empty string drops the attribute.
    /// </summary>
    public string SilverTheme
    {
      get
      {
        return silverSolutionConfiguration.SilverThemeName;
      }
      set
      {
        silverSolutionConfiguration.SilverThemeName = value;
      }
    }
    
    /// <summary>
    /// Read-only here. StoreSettings copies this value into the required
    /// SilverBusinessControllerConfigurationFile element.
    /// </summary>
    public string SilverBusinessControllerConfigurationFile
    {
      get
      {
        return silverSolutionConfiguration.BusinessControllersConfigurationFile;
      }
    }
    
    public string DefaultController
    {
      get
      {
        return silverSolutionSettings.DefaultController;
      }
      set
      {
        silverSolutionSettings.DefaultController = value;
      }
    }
 
    /// <summary>
    /// Setting this to an empty string removes the SilverTranslationsIdentifier element on the next
    /// StoreSettings.
    /// </summary>
    public string TranslationsIdentifier
    {
      get
      {
        return silverSolutionConfiguration.SilverTranslationsIdentifier;
      }
      set
      {
        silverSolutionConfiguration.SilverTranslationsIdentifier = value;
      }
    }

    public string TranslationsDatabase
    {
      get
      {
        return silverSolutionConfiguration.SilverTranslationsDatabase;
      }
      set
      {
        silverSolutionConfiguration.SilverTranslationsDatabase = value;
      }
    }

    /// <summary>
    /// The mail and SMTP properties forward to the configuration's user management object.
    /// StoreSettings persists them through its CreateNode or UpdateNode.
    /// </summary>
    public string MailFromAddress
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.MailFromAddress;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.MailFromAddress = value;
      }
    }

    public string SMTPServerAddress
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerAddress;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerAddress = value;
      }
    }
 
    public int SMTPServerPort
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerPort;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerPort = value;
      }
    }

    public bool SMTPEnableSSL
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.EnableSSL;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.EnableSSL = value;
      }
    }

    public bool SMTPServerRequiresAuthentication
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerRequiresAuthentication;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerRequiresAuthentication = value;
      }
    }

    public string SMTPServerUserName
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerUsername;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerUsername = value;
      }
    }

    public string SMTPServerUserDomain
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerUserDomain;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerUserDomain = value;
      }
    }

    public string SMTPServerPassword
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.SmtpServerPassword;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.SmtpServerPassword = value;
      }
    }

    /// <summary>
    /// Lets callers check for a controller before use. The controller properties below already
    /// tolerate a missing entity through GetPropertyValue and SetPropertyValue.
    /// </summary>
    public bool InternalAccessControllerExists
    {
      get
      {
        return (this.internalAccessControllerEntity != null);
      }
    }

    public bool ExternalAccessControllerExists
    {
      get
      {
        return (this.externalAccessControllerEntity != null);
      }
    }

    private Silver.BusinessEntities.BusinessEntityProperty InternalAccessControllerProperty(string propertyName)
    {
      return internalAccessControllerEntity.Data.Property(propertyName);
    }

    private Silver.BusinessEntities.BusinessEntityProperty ExternalAccessControllerProperty(string propertyName)
    {
      return externalAccessControllerEntity.Data.Property(propertyName);
    }

    /// <summary>
    /// Read-only, because the ID is the key the user count is based on.
    /// </summary>
    public string InternalAccessControllerID
    {
      get
      {
        return GetPropertyValue(this.internalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID);
      }
    }

    /// <summary>
    /// With no internal controller, the getter returns "" and the setter is silently a no-op. The
    /// external properties behave the same way.
    /// </summary>
    public string InternalAccessController
    {
      get
      {
        return GetPropertyValue(this.internalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER);
      } 
      set
      {
        SetPropertyValue(this.internalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER, value);
      }
    }

    public string InternalAccessControllerLookUp
    {
      get
      {
        return GetPropertyValue(this.internalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME);
      } 
      set
      {
        SetPropertyValue(this.internalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME, value);
      }
    }

    public string ExternalAccessControllerID
    {
      get
      {
        return GetPropertyValue(this.externalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID);
      }
    }

    public string ExternalAccessController
    {
      get
      {
        return GetPropertyValue(this.externalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER);
      } 
      set
      {
        SetPropertyValue(this.externalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLER, value);
      }
    }

    public string ExternalAccessControllerLookUp
    {
      get
      {
        return GetPropertyValue(this.externalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME);
      } 
      set
      {
        SetPropertyValue(this.externalAccessControllerEntity, Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_BUSINESSCONTROLLERLOOKUPNAME, value);
      }
    }

    /// <summary>
    /// These flags and the API key forward to the user management object and are saved with it in
    /// StoreSettings.
    /// </summary>
    public bool UseGoogle
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.UseGoogle;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.UseGoogle = value;
      }
    }

    public bool UseYahoo
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.UseYahoo;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.UseYahoo = value;
      }
    }

    public bool UseFacebook
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.UseFacebook;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.UseFacebook = value;
      }
    }

    public string FacebookAPIKey
    {
      get
      {
        return silverSolutionConfiguration.SolutionUserManagement.FacebookAPIKey;
      }
      set
      {
        silverSolutionConfiguration.SolutionUserManagement.FacebookAPIKey = value;
      }
    }

    /// <summary>
    /// Single-iteration form, used for both the decryption and the encryption keys.
    /// </summary>
    private string GenerateKey(string seed)
    {
      return GenerateKey(seed, 1);
    }

    /// <summary>
    /// Feeds each hash result back in as the next input. With iterations 1 the key is
    /// HashCode(seed); with 2 it is HashCode(HashCode(seed)); with 0 or a negative count the seed
    /// is returned unchanged. An empty seed returns an empty key without any hashing.
    /// </summary>
    private string GenerateKey(string seed, int iterations)
    {
      string key = "";
      if (seed.Length > 0)
      {
        key = seed;
        for (int i = 0; i < iterations; i++) key = Silver.Security.SecurityUtils.HashCode(key);
      }
      return key;
    }

    /// <summary>
    /// A null entity makes this a no-op, so setters for an absent controller change nothing.
    /// </summary>
    private void SetPropertyValue(Silver.BusinessEntities.SilverBusinessEntity sbe, string propertyName, object value)
    {
      if (sbe != null)
      {
        sbe.Data.Property(propertyName).Value = value;
      }
    }

    /// <summary>
    /// A null entity gives an empty string instead of throwing.
    /// </summary>
    private string GetPropertyValue(Silver.BusinessEntities.SilverBusinessEntity sbe, string propertyName)
    {
      if (sbe != null)
        return sbe.Data.Property(propertyName).ValueToString;
      else
        return "";
    }

    /// <summary>
    /// Passes the entity's solution column and access controller ID column, both as strings, to the
    /// facade's count. A missing entity gives 0 without any call.
    /// </summary>
    private int CountSilverUsersPerAccessControllerID(Silver.BusinessEntities.SilverBusinessEntity accessControllerEntity)
    {
      if (accessControllerEntity == null)
        return 0;
      else
        return accessControllerFacade.CountSilverUsersPerAccessControllerID(accessControllerEntity.Data.Property(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_SOLUTION).ValueToString, accessControllerEntity.Data.Property(Silver.BusinessControllers.AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERID).ValueToString);
    }
  }
}
