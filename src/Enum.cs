using MgrControllayer.SharedSDKParam;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using SHAREDSDK;

namespace MgrControllayer
{
    /// <summary>
    /// Members take implicit values from NONE = 0, so inserting a member renumbers every later one.
    /// </summary>
    public enum MGR_CTRL_EVENT_ID
    {
        NONE,

        SAMPLE,
        FILE_SYSTEM_CHANGED,
        FILE_SYSTEM_RENAME,

    }

    public enum MGR_CTRL_CMD
    {
        NONE,

        SET_FILE_METADATA,
        GET_FILE_METADATA,

        SET_FACEBOOK_OAUTH_CLEAR,
        SET_FACEBOOK_UPLOAD_VIDEO,
        SET_FACEBOOK_UPLOAD_PHOTO,
        SET_FACEBOOK_UPLOAD_URLLINK,
        SET_FACEBOOK_OAUTH,
        SET_YOUTUBE_OAUTH_CLEAR,
        SET_YOUTUBE_UPLOAD_VIDEO,
        SET_YOUTUBE_OAUTH,
        SET_TWITTER_OAUTH_CLEAR,
        SET_TWITTER_UPLOAD_PHOTO,
        SET_TWITTER_OAUTH,

        SET_FIRST_UPLOAD_TASK_FILE_STATE,
        SET_TASK_FILE_STATE, 
        SET_UPLOAD_TASK_UNINITUPLOADER,
        SET_UPLOADING_TASK_STOP,
        SET_START_UPLOAD,
        SET_THIS_TASK_INGORE,

        SET_DB_CREATE_DATABASE,
        SET_DB_REMOVE_DATABASE,
        SET_DB_COPY_DATABASE,
        SET_DB_MOVE_DATABASE,
        SET_DB_FILTERS,
        SET_DB_AUTO_SYNC,
        SET_DB_DELETE_FILE,
        SET_DB_DELETE_DIR,
        SET_DB_UPDATE_DBFILE,
        SET_DB_MODIFY_GAMETAG,

        SET_DB_ADD_UPLOAD_TASK,
        SET_DB_CLEAR_UPLOAD_TASK_LIST,

        GET_DB_UPLOAD_TASK_LIST,
        GET_DB_DEFAULT_DIR,
        GET_DB_FILES,
        GET_DB_FILE,
        GET_DB_FOLDER_LIST,
        GET_DB_SEARCH_FILES,
        GET_DB_THUMBNAIL,
        GET_DB_SUBDIRECTORIES,
        GET_DB_DIRECTORY,

        GET_DB_GAMETAG_ID,
        GET_DB_GAMETAG_NAME,
        GET_DB_GAMETAG_LIST,

        GET_FACEBOOK_USERINFO,
        GET_FACEBOOK_OAUTH,
        GET_YOUTUBE_USERINFO,
        GET_YOUTUBE_OAUTH,
        GET_YOUTUBE_REFRESH_TOKEN,
        GET_TWITTER_USERINFO,
        GET_TWITTER_OAUTH,

        GET_UPLOAD_TASKS_NUM,
        GET_WED_UNFINISHED_UPLOAD_TASKS_NUM,
        GET_FIRST_UPLOAD_TASK_FILE_STATE,
        GET_CHECK_FIRST_UPLOAD_TASK_FINISH,
        GET_TASK_UPLOAD_PROGRESS,
        GET_UPLOAD_TASK_LIST,
        RELEASE_UPLOAD_TASK_LIST,
        SET_TASK_LIST_STATUS_CALLBACK,
        /// <summary>
        /// Explicit 0xFF keeps this value fixed while members are added above it; the members above
        /// count up from NONE = 0, so inserting one shifts every later code.
        /// </summary>
        SAMPLE = 0xFF,
    };
}

//*************************************************
namespace MgrControllayer.SharedSDKParam
{
    public enum TASK_LIST_EVENT
    {
        TASK_LIST_ADD = 0,
        TASK_LIST_REMOVE,
        TASK_STATE_CHANGE,
    }

    /// <summary>
    /// The logout members follow the three sites at 3, 4 and 5, so an index of a site's logout
    /// entry is its site index plus 3 only while this order holds.
    /// </summary>
    public enum GARVIDEX_SHARED_WEB
    {
        FACEBOOK = 0,
        YOUTUBE,
        TWITTER,
        
        FACEBOOKLOGOUT,
        YOUTUBELOGOUT,
        TWITTERLOGOUT
    }

    public enum GARVIDEX_SHARED_FACEBOOK_UPLOAD_TYPE
    {
        VIDEO = 0,
        PHOTO,
        URLLINK
    }

    public enum GARVIDEX_SHARED_FACEBOOK_UPLOAD_PRIVACY
    {
        EVERYONE = 0,
        ALL_FRIENDS,
        FRIENDS_OF_FRIENDS,
        CUSTOM,
        SELF
    }

    public enum GARVIDEX_SHARED_YOUTUBE_UPLOAD_PRIVACY
    {
        UNLISTED = 0,
        PRIVATE,
        PUBLIC
    }

    /// <summary>
    /// Zero and positive values are success or status codes and negative values are errors, so a
    /// test for failure must check for less than zero and not for not equal to zero.
    /// </summary>
    public enum GARVIDEX_FILE_UPLOAD_ERROR
    {
        //status
        GARVIDEX_FILE_UPLOAD_GET_URL_WILL_WAIT = 5,      //  According to the Facebook policy, please wait for 20 sec to publish the button link to finish video uploading.  
        GARVIDEX_FILE_UPLOAD_MESSAGE_FAIL = 4,           //  Video uploads successfully, but there is no message from uploading.  
        GARVIDEX_FILE_UPLOAD_SUCCESS_PROVACY_BUT_MESSAGE_FAIL = 3,
        GARVIDEX_FILE_UPLOAD_SUCCESS_PAGES_NOT_INFO = 2,
        GARVIDEX_FILE_UPLOAD_SUCCESS_BUT_PROVACY_FAIL = 1,
        GARVIDEX_FILE_UPLOAD_SUCCESS = 0,
        //connection_ex_setting error code
        GARVIDEX_FILE_UPLOAD_ERROR_UNKNOWN = -1,
        GARVIDEX_FILE_UPLOAD_ERROR_INVAILD = -2,             //  Parameter error.  

        GARVIDEX_FILE_UPLOAD_ERROR_CONNECT_FAIL = -3,        //  Connect server fail. Please check network connection.   
        GARVIDEX_FILE_UPLOAD_ERROR_CONTENT_ERROR = -4,       //  Some content of the file is incorrect, please check your file.  
        GARVIDEX_FILE_UPLOAD_ERROR_ACCESS_TOKEN_ERROR = -5,  //  Access token get fail.  
        GARVIDEX_FILE_UPLOAD_ERROR_BUFFER_NOT_ENOUGH = -6,   //  Buffer is not enough. This error will returned when the buffer provided is not 
        //long enough. 
        GARVIDEX_FILE_IPLOAD_ERROR_CATEGORY_ID_ERROR = -7,
        GARVIDEX_FILE_UPLOAD_ERROR_FILE_ACCESS_TOKEN_API_ERROR = -8,     //  Get error from youtube api.  
        GARVIDEX_FILE_UPLOAD_ERROR_FILE_UPLOAD_CANCEL = -10,             //  The file is been canceling. 
        GARVIDEX_FILE_IPLOAD_ERROR_FILE_UPLOAD_NOT_START = -11,
        GARVIDEX_FILE_IPLOAD_ERROR_FILE_UPLOAD_NEED_TO_CANCEL = -12,     //  The file has been canceled, but uploader is still processing the cancel 
        //function. Please wait. 
        GARVIDEX_FILE_UPLOAD_ERROR_GET_OAUTH_FAIL = -13,                 //  Get data authorization fail.  
        GARVIDEX_FILE_UPLOAD_ERROR_STATUS_IS_A_DUPLICATE = -14,          //  If you make two or more requests to the Twitter API with the same status 
        //text within a short period of time, the Twitter API will reject all but 
        //the first request with a 403 Permission Denied error. 
        GARVIDEX_FILE_UPLOAD_ERROR_FILE_SIZE_OVER_LIMIT = -15,           //  The file size over twitter limit.  
        GARVIDEX_FILE_UPLOAD_ERROR_PLEASE_RETRY_YOUR_REQUEST_LATER = -16,
        GARVIDEX_FILE_UPLOAD_ERROR_CURL_INITIAL_FAIL = -17,              //  Curl initial error.  
        GARVIDEX_FILE_UPLOAD_ERROR_CURL_CREATE_MEMORY_FAIL = -18,        //  Cannot create memory for curl.  
        GARVIDEX_FILE_UPLOAD_ERROR_FILE_NOT_EXIST = -19,                 //  File not exist.  
        GARVIDEX_FILE_INIT_FAILED = -20,                                 //  can't allocate memory or can't create memory mapping  
        GARVIDEX_FILE_UPLOAD_ERROR_ACCESSTOKEN_FAILED = -21,             //  access token maybe expired, the SDK couldn't get it  
        GARVIDEX_FILE_UPLOADER_INIT_FAILED = -22,                        //  init uploader failed.  
        GARVIDEX_FILE_UPLOAD_ERROR_FILE_EXIST = -23,                     //  File already exist.

        /// <summary>
        /// This sits far outside the -1 to -23 run, so range checks over the sequential errors do
        /// not include it.
        /// </summary>
        GARVIDEX_FILE_UPLOAD_ERROR_PIONTER_INCORRECT = -1234,
    }

    /// <summary>
    /// emError defaults to GARVIDEX_FILE_UPLOAD_ERROR_UNKNOWN, so a caller that omits it reports -1
    /// even when the state change is not a failure.
    /// </summary>
    public delegate void TASK_LIST_STATUS_CALLBACK_FUNC(TASK_LIST_EVENT _event, GARVIDEX_SHARED_WEB _platform, string _filename, FILE_UPLOAD_STATE _nState, GARVIDEX_FILE_UPLOAD_ERROR emError = GARVIDEX_FILE_UPLOAD_ERROR.GARVIDEX_FILE_UPLOAD_ERROR_UNKNOWN);

    /// <summary>
    /// Values count up from NONE = 0 in the order listed; moving a member changes its number.
    /// </summary>
    public enum FILE_UPLOAD_STATE
    {
        NONE = 0,

        PREPARE,

        UPLOADING,

        FINISHUPLOAD,

        REMOVE,

        STOP,

        UPLOADFAIL,
    };    
}

namespace SHAREDSDK
{
    /// <summary>
    /// Sequence = 0 handles one task at a time and Simultaneous = 1 runs several tasks together.
    /// </summary>
    public enum GARVIDEX_FILE_Upload_Order
    {
        Sequence = 0, // GARVIDEX lib handles task by task 
        Simultaneous = 1, // multi task at the same time
    }
    
    /// <summary>
    /// As with the upload codes, positive values are status that the caller acts on and do not mean
    /// failure.
    /// </summary>
    public enum GARVIDEX_LIB_STREAM_ERROR
    {
        //status
        GARVIDEX_LIB_STREAM_GOOGLE_AUTH_SLOWDOWN = 2,    //  Get slow down from google authentication, the user need to slow down it.
        GARVIDEX_LIB_STREAM_GOOGLE_AUTH_WAIT = 1,        //  Google authenticate need user checked, user should goto url and confirm. 
        //  Please note if accesstoken still not found, this should be something wrong.  
        GARVIDEX_LIB_STREAM_SUCCESS = 0,


        GARVIDEX_LIB_STREAM_ERROR_UNKNOWN = -1,

        GARVIDEX_LIB_STREAM_ERROR_INVAILD = -2,                 //  Parameter error.  

        GARVIDEX_LIB_STREAM_ERROR_CONNECT_FAIL = -3,             //  Connect server fail. Please check network connection.   
        GARVIDEX_LIB_STREAM_ERROR_CONTENT_ERROR = -4,            //  Some content of the file is incorrect, please check your file.  
        GARVIDEX_LIB_STREAM_ERROR_ACCESS_TOKEN_ERROR = -5,       //  Access token get fail.  
        /// <summary>
        /// This shares the value -5 with ACCESS_TOKEN_ERROR, so a switch cannot have case labels
        /// for both and Enum.ToString on -5 may return either name.
        /// </summary>
        GARVIDEX_LIB_STREAM_ERROR_INDEX = -5,
        GARVIDEX_LIB_STREAM_ERROR_BUFFER_NOT_ENOUGH = -6,        //  Buffer is not enough. This error will returned when the buffer provided is not 
        //long enough. 
        GARVIDEX_LIB_STREAM_ERROR_INVAILD_REFRESH_TOKEN = -7,    //  Invaild Refresh Token   
        GARVIDEX_LIB_STREAM_ERROR_ACCESS_TOKEN_API_ERROR = -8,   //  Get error from google api.  
        GARVIDEX_LIB_STREAM_ERROR_NICONICO_XML_FAIL = -9,        //  Xml file that niconico return is not valid.  
        GARVIDEX_LIB_STREAM_ERROR_CURL_INITIAL_FAIL = -10,       //  Curl initial error.  
        GARVIDEX_LIB_STREAM_ERROR_CURL_CREATE_MEMORY_FAIL = -11, //  Cannot create memory for curl.  
        GARVIDEX_LIB_STREAM_ERROR_OUT_OF_RANGE = -12,            //  Index out of range.  

        GARVIDEX_LIB_STREAM_ERROR_START_TIME_SHOULD_BE_FUTURE = -13,  //  Start time should be in the future.  
        GARVIDEX_LIB_STREAM_ERROR_END_TIME_SHOULD_BE_AFTER_START_TIME_IN_FUTURE = -14,// End time should be in the future, and whose value is after Start time.  
        GARVIDEX_LIB_STREAM_ERROR_INVALID_FORMAT = -15,	//  The start time or end time has invalid time format. 	
    };
}
namespace mshtml
{
    [ComImport]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    public interface IHTMLDocument
    {
    }

    /// <summary>
    /// The GUID and DispId values must match the COM interface exactly; a wrong value makes the
    /// cast or call fail at run time rather than at compile time. These interfaces are called
    /// through IDispatch, so each call goes by its DispId rather than by its vtable slot.
    /// </summary>
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        IHTMLElementCollection forms { [return: MarshalAs(UnmanagedType.Interface)] [DispId(1010)] get; }
    }
    /// <summary>
    /// DefaultMember item lets an indexer resolve through the COM default member.
    /// </summary>
    [DefaultMember("item")]
    [ComImport]
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator slot; the custom marshaler turns the returned COM
        /// enumerator into a .NET IEnumerator so foreach works.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        /// <summary>
        /// The same DispId is used for get and set, as COM properties share one dispatch id.
        /// </summary>
        string innerText { [return: MarshalAs(UnmanagedType.BStr)] [DispId(-2147417085)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(-2147417085)] set; }

        [DispId(-2147417079)]
        void click();
    }

    /// <summary>
    /// Being IEnumerable lets a foreach walk the form's elements.
    /// </summary>
    [Guid("3050F1F7-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("item")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLFormElement : IEnumerable
    {
        string action { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1001)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1001)] set; }

        /// <summary>
        /// submit sends the form to its action address without raising a click on any button.
        /// </summary>
        [DispId(1009)]
        void submit();
    }
}
//*************************************************
