/*
 * A CGI endpoint's URL, URL with parameters, name, and values keyed by VLCgiParams.
 */
using System.Collections.Generic;

public interface IVLCgi
{
    string Url { get; }
    string UrlWithParams { get; }
    string Name { get; }
    Dictionary<VLCgiParams, System.Object> Params { get; }
}
