/*
 * Turns parsed JSON data (strings, boxed numbers, object lists and string-keyed dictionaries) into
 * typed objects by reflection. instantiateFromData chooses a branch from the target type and
 * recurses into list elements, dictionary keys and values, and the public fields of BratazoObject
 * subclasses. One call therefore builds a whole object graph.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace SeldeVik {
  public class Deserializer {
    public Deserializer() {
    }

    /// <summary>
    /// Null data gives null for any target type. When the data has the wrong shape, the mismatch is
    /// logged and the cast that follows still throws.
    /// </summary>
    static public System.Object instantiateFromData(Type type, System.Object data) {
      System.Object result = null;
      if(data == null) {
        // This will only happen when deserializing a specific object, by setting the
        // fields individually. instantiateFromData above will be called with the value
        // of the specific data field, which may be null.

        return null;
      }
      if(type.IsPrimitive) {
        if(type.Equals(typeof(System.Single))) {
          result = System.Convert.ToSingle(data);
        } else if(type.Equals(typeof(System.Double))) {
          result = System.Convert.ToDouble(data);
        } else if(type.Equals(typeof(System.Int32))) {
          // An int arrives either as a string, parsed with Int32.Parse, or as a boxed long that is
          // narrowed to Int32.
          if((Type)data.GetType() == typeof(string)) {
            result = Int32.Parse((string)data);
          } else {
            result = (Int32)((long)data);
          }
        } else {
          // Other primitives, such as bool, are passed through unchanged.
          result = data;
        }
      } else if(type == typeof(string)) {
        // Numbers requested as strings become their decimal text, so 42L becomes "42". Any other
        // value is returned as it is.
        if((Type)data.GetType()==typeof(int) || (Type)data.GetType()==typeof(long) || (Type)data.GetType()==typeof(long) || (Type)data.GetType()==typeof(float) || (Type)data.GetType()==typeof(double) ) {
          result = string.Empty + data;
        } else {
          result = data;
        }
      } else if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
        if(!data.GetType().Equals(typeof(List<object>))) {
          Logger.debug("Trying to instantiate list object from non-list");
        }
        List<System.Object> elts = (List<System.Object>)data;

        Type[] typeArgs = type.GetGenericArguments();
        Type argType = typeArgs[0];

        System.Collections.IList eltList = (System.Collections.IList)Activator.CreateInstance(type);
        foreach(System.Object rawElt in elts) {
          System.Object elt = instantiateFromData(argType, rawElt);
          eltList.Add(elt);
        }
        result = eltList;
      } else if(type.IsSubclassOf(typeof(BratazoObject))) {
        if(!data.GetType().IsGenericType || data.GetType().GetGenericTypeDefinition() != typeof(Dictionary<,>)) {
          Logger.debug("Trying to instantiate object from non-dictionary (type " + data.GetType()+") value = " + data);
        }
        Dictionary<string, System.Object> dataDict = (Dictionary<string, System.Object>)data;

        // See if we have a type specified
        if(dataDict.ContainsKey("type")) {
          // A "type" entry can select a subclass. The name is tried first inside the SeldeVik
          // namespace and then as given, and it is used only if it can be assigned to the
          // requested type. Otherwise the requested type itself is built.
          Type overrideType = Type.GetType("SeldeVik."+(string)dataDict["type"]);
          if(overrideType != null && type.IsAssignableFrom(overrideType)) {
            type = overrideType;
          } else {
            overrideType = Type.GetType((string)dataDict["type"]);
            if(overrideType != null && type.IsAssignableFrom(overrideType)) {
              Logger.debug("Found subclass "+dataDict["type"]);
              type = overrideType;
            }
          }
        }

        // Needs a public parameterless constructor. Only public fields whose names exactly match
        // dictionary keys are filled; other fields keep their constructor values.
        System.Object newObject = Activator.CreateInstance(type);
        var mi = type.GetFields();
        for(int i = 0; i < mi.Length; i ++) {
          string fieldName = mi[i].Name;
          Type fieldType = mi[i].FieldType;
          if(dataDict.ContainsKey(fieldName)) {
            System.Object fieldValue = dataDict[fieldName];
            System.Object instVal = instantiateFromData(fieldType, fieldValue);
            mi[i].SetValue(newObject, instVal);
          }
        }
        result = newObject;
      } else if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
        if(data.GetType().GetGenericTypeDefinition() != typeof(Dictionary<,>)) {
          Logger.debug("Trying to instantiate dictionary from non-dictionary (type "+data.GetType()+")");
        }

        Type[] typeArgs = type.GetGenericArguments();
        Type keyType = typeArgs[0];
        Type valueType = typeArgs[1];
        System.Collections.IDictionary newDict = (System.Collections.IDictionary)Activator.CreateInstance(type);
        Dictionary<string, System.Object> dict = (Dictionary<string, System.Object>)data;
        // Input keys are always strings and are converted to the key type, so "7" becomes 7 for an
        // int key.
        foreach(string key in dict.Keys) {
          System.Object keyInst = instantiateFromData(keyType, key);
          System.Object valInst = instantiateFromData(valueType, dict[key]);
          newDict[keyInst] = valInst;
        }
        result = newDict;
      }
      else {// Assume it's an enum
        result = data;
      }
      return result;
    } // instantiateFromData
  } // class Deserializer
} // namespace SeldeVik
