/*
 * Plain data holder with settable properties, plus a public field SNZaehlID that starts as an
 * empty string rather than null.
 */
using System;

namespace WebTicketing.API.Lib
{
  public class TZaehlerstand
  {
    public string Typ { get; set; }
    public DateTime Datum { get; set; }
    public double Stand { get; set; }
    public string Bemerkung { get; set; }
    public bool Ungueltig { get; set; }
    public bool IsBerechnet { get; set; }
    public string SNZaehlID = "";
  }
}
