using System.Net;

// RequestState class passed to the asynchronous call-back.
public class RequestState
{
	// This class stores the State of the request.
	
	public WebRequest webRequest;
	public WebResponse webResponse;
	public string errorMessage;
  
  /// <summary>
  /// All fields start null; the asynchronous call-back fills them in.
  /// </summary>
  public RequestState() 
  {
    webRequest = null;
    webResponse = null;
    errorMessage = null;
  }
}
