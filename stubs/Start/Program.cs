// Stand-in for BepInEx's chainloader and the game's Unity player: loads the plug-in, shows one of
// the game's dialogs and runs one frame per line of standard input, the line naming the keys held
// in that frame (e.g. "DownArrow", "LeftAlt Backslash"). At end of input the plug-in is unloaded.
using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using QuZhongJianAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        Console.InputEncoding = new UTF8Encoding(false);
        Paths.GameRootPath = Directory.GetCurrentDirectory();
        var manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<Plugin>();

        var dialog = BuildDialog();
        SceneManager.LoadScene("Menu");
        dialog.gameObject.SetActive(true);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var keys = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            PlayerLoop.RunFrame(keys);
        }
        UnityEngine.Object.Destroy(manager);
    }

    /// <summary>A dialog as the game lays it out: title, body, and each button in a wrapper beside its label.</summary>
    private static UIWindowDialog BuildDialog()
    {
        var root = new GameObject("UIWindowDialog");
        root.SetActive(false);
        var dialog = root.AddComponent<UIWindowDialog>();
        dialog.WindowId = (int)UIWindowId.Dialog;
        dialog.title = AddChild(root, "Title").AddComponent<Text>();
        dialog.title.text = "提示";
        dialog.dialog = AddChild(root, "Content").AddComponent<Text>();
        dialog.dialog.text = "确定要退出游戏吗？";
        dialog.btn1 = AddButton(dialog, "Btn1", "确定");
        dialog.btn2 = AddButton(dialog, "Btn2", "取消");
        return dialog;
    }

    private static Button AddButton(UIWindowDialog dialog, string name, string label)
    {
        var wrapper = AddChild(dialog.gameObject, name);
        AddChild(wrapper, "Text").AddComponent<Text>().text = label;
        var button = AddChild(wrapper, "btn").AddComponent<Button>();
        button.onClick.AddListener(() =>
        {
            Console.WriteLine($"[Game] {label} clicked, dialog closed");
            dialog.gameObject.SetActive(false);
        });
        return button;
    }

    private static GameObject AddChild(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
