using System;
using System.Runtime.Serialization;

/// <summary>
/// API error carrying a code, a message and a payload, all kept when the exception is serialized.
/// </summary>
[Serializable]
public class APIErrorException : Exception 
{
    private string _code;
    public string code
    {
        get {return _code;}
        set {_code = value;}
    }

    /// <summary>
    /// Separate from Exception.Message. The string constructors set only the base message, so this
    /// stays null unless assigned.
    /// </summary>
    private string _message;
    public string message
    {
        get {return _message;}
        set {_message = value;}
    }

    private object _data;
    public object data
    {
        get {return _data;}
        set {_data = value;}
    }

    //
    // Summary:
    //     Initializes a new instance of the System.Exception class.
    public APIErrorException()
    {

    }
    //
    // Summary:
    //     Initializes a new instance of the System.Exception class with a specified error
    //     message.
    //
    // Parameters:
    //   message:
    //     The message that describes the error.
    public APIErrorException(string message):base(message)
    {

    }
    //
    // Summary:
    //     Initializes a new instance of the System.Exception class with a specified error
    //     message and a reference to the inner exception that is the cause of this exception.
    //
    // Parameters:
    //   message:
    //     The error message that explains the reason for the exception.
    //
    //   innerException:
    //     The exception that is the cause of the current exception. If the innerException
    //     parameter is not null, the current exception is raised in a catch block that
    //     handles the inner exception.
    public APIErrorException(string message, Exception innerException):base (message, innerException)
    {
        
    }
    /// <summary>
    /// Reads back the same keys that GetObjectData writes. Renaming a key on one side breaks
    /// deserialization.
    /// </summary>
    protected APIErrorException(SerializationInfo info, StreamingContext context):base(info, context)
    {
        if(info != null)
        {
            _code = info.GetString("_code");
            _message = info.GetString("_message");
            // _data is stored as object, so its runtime type must itself be serializable.
            _data = info.GetValue("_data", typeof(object));
        }
    }

    //
    // Summary:
    //     When overridden in a derived class, sets the System.Runtime.Serialization.SerializationInfo
    //     with information about the exception.
    //
    // Parameters:
    //   info:
    //     The object that holds the serialized object data about the exception being thrown.
    //
    //   context:
    //     The contextual information about the source or destination.
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The base call comes first so the standard exception fields are stored too.
        base.GetObjectData(info, context);
        if(info != null)
        {
            info.AddValue("_code", _code);
            info.AddValue("_message", _message);
            info.AddValue("_data", _data);
        }
    }
}
