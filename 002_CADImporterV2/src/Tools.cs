/*
 * Converts Unity vectors and colours to space-separated text, and reads numbers and vectors back
 * from strings and XML attributes. Writers use the current culture and then swap commas for dots.
 * Readers parse with en-US, so text written here reads back the same. Attribute helpers get their
 * text from GetAttribute, split it into tokens and fill vectors, falling back to a default when
 * values are missing.
 */
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace CADImporter_V2
{
  internal class Tools
  {
    public static void ClearConsole()
    {
      Debug.ClearDeveloperConsole();
    }

    public static string ToString(Vector2 v)
    {
      // Replacing commas turns a comma-decimal culture's "1,5" into "1.5", which matches the en-US
      // parsing the readers use.
      return (v.x.ToString() + " " + v.y.ToString()).Replace(",", ".");
    }

    public static string ToString(Vector3 v)
    {
      return (v.x.ToString() + " " + v.y.ToString() + " " + v.z.ToString()).Replace(",", ".");
    }

    public static string[] TokensFromString(string v)
    {
      // Commas and spaces both count as separators, and the empty tokens that repeated separators
      // leave are dropped, so "1, 2,,3" yields three tokens; null or empty input yields none.
      return string.IsNullOrEmpty(v) ? new string[0] : v.Split(',', ' ').Where(x => !string.IsNullOrEmpty(x)).ToArray();
    }

    public static int[] IntArrayFromString(string v)
    {
      return TokensFromString(v).Select(int.Parse).ToArray();
    }

    public static float[] FloatArrayFromString(string v)
    {
      return TokensFromString(v).Select(token => {
        return float.Parse(token, new CultureInfo("en-US"));
      }).ToArray();
    }

    public static Vector3 Vector3FromString(string v, float defaultScalar = 0f)
    {
      float[] floats = FloatArrayFromString(v);
      // Two values match neither branch, so "1 2" gives the default scalar in every component,
      // while "5" gives (5,5,5) and any values past the third are ignored.
      if (floats.Length >= 3)
      {
        return new Vector3(floats[0], floats[1], floats[2]);
      }
      else if (floats.Length == 1)
      {
        return new Vector3(floats[0], floats[0], floats[0]);
      }
      else
      {
        return new Vector3(defaultScalar, defaultScalar, defaultScalar);
      }
    }

    public static Vector4 Vector4FromString(string v, float defaultScalar = 0f)
    {
      float[] floats = FloatArrayFromString(v);
      if (floats.Length >= 4)
      {
        return new Vector4(floats[0], floats[1], floats[2], floats[3]);
      }
      else if (floats.Length == 1)
      {
        return new Vector4(floats[0], floats[0], floats[0], floats[0]);
      }
      else
      {
        return new Vector4(defaultScalar, defaultScalar, defaultScalar, defaultScalar);
      }
    }

    public static string GetAttribute(XmlNode node, string attrib)
    {
      if (node.Attributes != null)
      {
        XmlAttribute val = node.Attributes[attrib];
        if (val != null)
          return val.Value;
      }
      // A missing attribute, or a node with no attributes at all, comes back as an empty string,
      // which callers treat as absent.
      return "";
    }

    public static Vector3 Vector3FromAttribute(XmlNode node, string attrib, float defaultScalar = 0f)
    {
      return Vector3FromString(Tools.GetAttribute(node, attrib), defaultScalar);
    }

    public static Vector4 Vector4FromAttribute(XmlNode node, string attrib, float defaultScalar = 0f)
    {
      return Vector4FromString(Tools.GetAttribute(node, attrib), defaultScalar);
    }

    public static float FloatFromAttribute(XmlNode node, string attrib)
    {
      string attributeString = GetAttribute(node, attrib);
      // An absent attribute reads as 0, but a present one that is not a number makes float.Parse
      // throw.
      return attributeString == "" ? 0f : float.Parse(attributeString, new CultureInfo("en-US"));
    }

    public static string ToString(Color c)
    {
      return (c.r.ToString() + " " + c.g.ToString() + " " + c.b.ToString()).Replace(",", ".");
    }

    public static double ToRadians(double degrees)
    {
      return (float)System.Math.PI / 180f * degrees;
    }

    public static float ToDegrees(float radians)
    {
      return 180f / (float)System.Math.PI * radians;
    }
  }
}
