/*
 * Splits URL strings into scheme, file path and the query or fragment tail, and resolves relative
 * URLs against a base. MakeFullPath uses IsRelativeUrl to decide whether to resolve at all, then
 * FilePath to peel off each tail before it walks the path segments.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace WordUtil;

public class Url {
  public static bool IsRelativeUrl (string url) {
    url = Util.isEmpty(url) ? "" : url;
    return url == "" || (Util.isEmpty(Url.Scheme(url)) && url.IndexOf('/') != 0);
  }

  public static string ExtractAfterFile (string url) {
    url = Util.isEmpty(url) ? "" : url;
    return url.Substring(Url.FilePath(url).Length);
  }

  public static string FilePath (string url) {
    url = Util.isEmpty(url) ? "" : url;
    int index = url.IndexOf('?');
    if (index != -1) {
      url = url.Substring(0, index);
    }

    index = url.IndexOf('#');
    if (index != -1) {
      url = url.Substring(0, index);
    }
  
    return url;
  }

  // 获取url的scheme
  public static string Scheme (string url) {
    url = Util.isEmpty(url) ? "" : url;
    string result = "";
    string firstChar = url.Length > 0 ? url.Substring(0, 1) : "";
    int index = url.IndexOf(':');

    if (firstChar != "." && firstChar != "/" && firstChar != "#" && index != -1) {
      result = url.Substring(0, index + 1).ToLower().Trim();
    }
    return result;
  }

  public static string MakeFullPath (string? relUrl, string? baseUrl) {
    if (!Url.IsRelativeUrl(relUrl) || Url.IsRelativeUrl(baseUrl)) {
      // 相对路径或者不是相对路径
      return relUrl;
    }
    relUrl = Util.isEmpty(relUrl) ? "" : relUrl;
    string[] baseArr = Url.FilePath(baseUrl).Split('/');
    string relFilePath = Url.FilePath(relUrl);
    string afterFilePath = relUrl.Substring(relFilePath.Length);
    string[] relArr = relFilePath.Split('/');
    List<string> rel = new List<string>();
    rel.AddRange (baseArr);
    // An empty relative path, as in "#top", keeps the whole base path and only appends the tail.
    if (relArr.Length > 1 || !Util.isEmpty(relArr[0])) {
      rel.RemoveAt(rel.Count - 1);
      for (int i = 0; i < relArr.Length; i++) {
        string eachRel = relArr[i];
        if (eachRel == "..") {
          rel.RemoveAt(rel.Count - 1);
        } else if (eachRel != ".") {
          rel.Add(eachRel);
        }
      }
    }

    return String.Join("/", rel.ToArray()) + afterFilePath;
  }

  public static string ToFwdSlash (string path) {
    if (Util.isEmpty(path)) {
      return "";
    }
    return path.Replace('\\', '/');
  }  
}
