/// <summary>
/// How a social filter's request is made: through the page's JavaScript or by opening a URL.
/// Read as an int from the social settings ("request_type"); Js is the default.
/// </summary>
public enum WebRequestType
{
    Js = 0,
    Url = 1,
}
