/*
 * Appends "42" to the builder when the name is NUMBER and "0" for any other name; text already in
 * the builder is kept.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;

public class TestScripti2RandomNumber : MonoBehaviour
{
    public TestScripti2RandomNumber()
    {
    }

    public void GetRandomNumber(string name, StringBuilder value)
    {
        if (name == "NUMBER")
            value.Append("42");
        else
            value.Append("0");
    }
}
