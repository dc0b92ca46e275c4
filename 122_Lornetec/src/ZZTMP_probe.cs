namespace Lornetec.Utilities.NetStandard.Ranges {
 public class Range<T> { public Range(T s, T e){Start=s;End=e;} public T Start; public T End; }
 public class Range<T,V> : Range<T> { public Range(T s, T e, V v):base(s,e){Value=v;} public V Value; }
 public static class RX { public static int Length(this Range<int> r)=>r.End-r.Start;
  public static System.Collections.Generic.IEnumerable<Range<int,R>> RangeZip<V,R>(this System.Collections.Generic.IEnumerable<Range<int,V>> a, System.Collections.Generic.IEnumerable<Range<int>> b, System.Func<Range<int>,Range<int,V>,Range<int>,R> f) => null; }
}
