/*
 * Runs a callback and rethrows any exception wrapped in PageProcessingException with the page
 * index and side; the Action overload also writes the original exception to the console first.
 */
using System;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.PDF.PDFiumTextExtraction {
  public static class PageProcessingHelper {
    public static void Wrap(int pageIndex, Side? s, Action a) {
      try {
        a();
      } catch (Exception e) {
        Console.WriteLine(e);
        throw new PageProcessingException(pageIndex, s, e);
      }
    }

    public static T Wrap<T>(int pageIndex, Side? s, Func<T> f) {
      try {
        return f();
      } catch (Exception e) {
        throw new PageProcessingException(pageIndex, s, e);
      }
    }
  }
}
