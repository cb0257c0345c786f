/*
 * Kinds of work item, numbered so that the value encodes platform and slot. Push and email use
 * small values, the Windows and external kinds fixed values, Android the values 91 to 99, and
 * Apple values whose hundreds digit is the slot and units digit the variant. Because enum members
 * may share a value, an alias and its original cannot be told apart once stored as a number.
 */
namespace Pridanor.Common.Data
{
    public enum WorkItemType
    {
        Unknown,
        PushNotification,
        /// <summary>
        /// Shares the value 1 with PushNotification, so converting 1 back to a name may yield
        /// either member.
        /// </summary>
        PushNotificationForAppleProduction = 1, // copy of PushNotification, but the more verbose name to help match column in database
        /// <summary>
        /// Implicitly 2, one past the preceding member's value of 1.
        /// </summary>
        EmailNotification,
        /*
        when adding a new platform, copy all of the previous platform entries making the first digit one larger.
        The last platform added was 9, making the next row 91
        */
        PushNotificationForWindows = 8,
        PushNotificationForWindowsPhone = 9,
        ExternalPushNotification = 10,
        /// <summary>
        /// Tens digit 9 marks this Android set and the units digit its slot, so slot 3 is 93.
        /// </summary>
        PushNotificationForAndroidGcm = 91,
        PushNotificationForAndroidGcm2 = 92,
        PushNotificationForAndroidGcm3 = 93,
        PushNotificationForAndroidGcm4 = 94,
        PushNotificationForAndroidGcm5 = 95,
        PushNotificationForAndroidGcm6 = 96,
        PushNotificationForAndroidGcm7 = 97,
        PushNotificationForAndroidGcm8 = 98,
        PushNotificationForAndroidGcm9 = 99,
        /// <summary>
        /// In Apple slot one, production shares 1 with PushNotification, while the other variants
        /// take 102 to 104 by units digit.
        /// </summary>
        PushNotificationForAppleProductionEnterprise = 102,
        PushNotificationForAppleDevelopment = 103,
        PushNotificationForAppleDevelopmentEnterprise = 104,
        /// <summary>
        /// From slot two on, value is slot times 100 plus variant: production 1, production
        /// enterprise 2, development 3, development enterprise 4; so slot 5 development is 503.
        /// </summary>
        PushNotificationForAppleProduction2 = 201,
        PushNotificationForAppleProductionEnterprise2 = 202,
        PushNotificationForAppleDevelopment2 = 203,
        PushNotificationForAppleDevelopmentEnterprise2 = 204,
        PushNotificationForAppleProduction3 = 301,
        PushNotificationForAppleProductionEnterprise3 = 302,
        PushNotificationForAppleDevelopment3 = 303,
        PushNotificationForAppleDevelopmentEnterprise3 = 304,
        PushNotificationForAppleProduction4 = 401,
        PushNotificationForAppleProductionEnterprise4 = 402,
        PushNotificationForAppleDevelopment4 = 403,
        PushNotificationForAppleDevelopmentEnterprise4 = 404,
        PushNotificationForAppleProduction5 = 501,
        PushNotificationForAppleProductionEnterprise5 = 502,
        PushNotificationForAppleDevelopment5 = 503,
        PushNotificationForAppleDevelopmentEnterprise5 = 504,
        PushNotificationForAppleProduction6 = 601,
        PushNotificationForAppleProductionEnterprise6 = 602,
        PushNotificationForAppleDevelopment6 = 603,
        PushNotificationForAppleDevelopmentEnterprise6 = 604,
        PushNotificationForAppleProduction7 = 701,
        PushNotificationForAppleProductionEnterprise7 = 702,
        PushNotificationForAppleDevelopment7 = 703,
        PushNotificationForAppleDevelopmentEnterprise7 = 704,
        PushNotificationForAppleProduction8 = 801,
        PushNotificationForAppleProductionEnterprise8 = 802,
        PushNotificationForAppleDevelopment8 = 803,
        PushNotificationForAppleDevelopmentEnterprise8 = 804,
        PushNotificationForAppleProduction9 = 901,
        PushNotificationForAppleProductionEnterprise9 = 902,
        PushNotificationForAppleDevelopment9 = 903,
        PushNotificationForAppleDevelopmentEnterprise9 = 904,
    }
}
