// The host's part: plays the AID's scenes in real time and reads commands from standard input:
//   Component.Method [arg]   calls that public method on the scene's active component, as a click would
//   Name.Method [arg]        the same on the GameObject called Name (e.g. FirmwareUpdateDialog.SetActive true)
//   set Name value           types into an InputField, sets a Toggle or picks a Dropdown entry
//   click Name               clicks the Button (or flips the Toggle) on the GameObject called or labelled Name
//   key KeyCode              presses a key for one frame
//   wait seconds             waits before the next command
//   show                     prints the active GameObjects with their texts
//   quit                     quits (as does the end of the input)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string sLine;
            while ((sLine = Console.ReadLine()) != null)
                commands.Add(sLine);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Scenes.Register();
        PlayerLoop.Boot();
        var clock = Stopwatch.StartNew();
        double dLast = 0;
        float fWaitUntil = 0;
        while (PlayerLoop.isRunning)
        {
            if (Time.time >= fWaitUntil && commands.TryTake(out string sCommand))
                fWaitUntil = Run(sCommand.Trim());
            double dNow = clock.Elapsed.TotalSeconds;
            PlayerLoop.Frame((float)(dNow - dLast));
            dLast = dNow;
            Thread.Sleep(33);
        }
    }

    public static float Run(string sCommand)
    {
        string[] words = sCommand.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return 0;
        try
        {
            switch (words[0])
            {
                case "quit":
                    Application.Quit();
                    break;
                case "show":
                    Console.WriteLine(Show());
                    break;
                case "wait":
                    return Time.time + float.Parse(words[1]);
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "set":
                    Set(Named(words[1]), words.Length > 2 ? words[2] : "");
                    break;
                case "click":
                    GameObject target = Named(sCommand.Substring(6));
                    if (target.GetComponent<Toggle>() is Toggle toggle)
                        toggle.isOn = !toggle.isOn;
                    else
                        target.GetComponent<Button>().onClick.Invoke();
                    break;
                default:
                    Call(words[0], string.Join(" ", words.Skip(1)));
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("? " + sCommand + ": " + (e.InnerException ?? e).Message);
        }
        return 0;
    }

    static GameObject Named(string sName)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).OrderBy(go => go.activeInHierarchy ? 0 : 1)
            .First(go => go.name == sName || go.GetComponent<Text>()?.text == sName);
    }

    static void Set(GameObject target, string sValue)
    {
        if (target.GetComponent<InputField>() is InputField field)
            field.text = sValue;
        else if (target.GetComponent<Toggle>() is Toggle toggle)
            toggle.isOn = bool.Parse(sValue);
        else
            target.GetComponent<Dropdown>().value = target.GetComponent<Dropdown>().options.FindIndex(o => o.text == sValue);
    }

    static void Call(string sTarget, string sArgument)
    {
        int iDot = sTarget.LastIndexOf('.');
        string sName = sTarget.Substring(0, iDot);
        string sMethod = sTarget.Substring(iDot + 1);
        object instance = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(false).FirstOrDefault(c => c.GetType().Name == sName)
            ?? (object)Named(sName);
        MethodInfo method = instance.GetType().GetMethods().First(m => m.Name == sMethod && m.GetParameters().Length == (sArgument == "" ? 0 : 1));
        object[] arguments = sArgument == "" ? null : new[] { Convert.ChangeType(sArgument, method.GetParameters()[0].ParameterType) };
        method.Invoke(instance, arguments);
    }

    // The active GameObjects, indented by depth, with what they show.
    public static string Show()
    {
        var text = new StringBuilder();
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>(false).Where(t => t.parent == null))
            Show(t, 0, text);
        return text.ToString();
    }

    static void Show(Transform t, int iDepth, StringBuilder text)
    {
        if (!t.gameObject.activeSelf)
            return;
        GameObject go = t.gameObject;
        text.Append(new string(' ', iDepth * 2)).Append(go.name);
        if (go.GetComponent<Text>() is Text label && label.text != "")
            text.Append(": \"").Append(label.text).Append('"');
        if (go.GetComponent<InputField>() is InputField field)
            text.Append(" [").Append(field.text).Append(']');
        if (go.GetComponent<Toggle>() is Toggle toggle)
            text.Append(toggle.isOn ? " [on]" : " [off]");
        if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            text.Append(" [").Append(string.Join(" | ", dropdown.options.Select(o => o.text))).Append("] = ").Append(dropdown.captionText);
        text.AppendLine();
        for (int i = 0; i < t.childCount; i++)
            Show(t.GetChild(i), iDepth + 1, text);
    }
}
