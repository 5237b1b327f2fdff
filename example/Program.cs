// The start: loads the plug-in into a small world, names a boat and a door through the dialog,
// runs a few frames and prints what the player sees.
// Usage: dotnet run --project example -- "boat name" "door name"
using System;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;

string boatName = args.Length > 0 ? args[0] : "Sea Wolf";
string doorName = args.Length > 1 ? args[1] : "Front Door";

Host.Start();
GameObject boat = Host.Spawn("Karve", new Vector3(0f, 0f, 30f));
GameObject door = Host.Spawn("wood_door", new Vector3(4f, 0f, 24f));
Host.Player.transform.position = new Vector3(0f, 0f, 24f);
Host.Camera.transform.position = new Vector3(0f, 2f, 10f);
ShipControlls rudder = boat.GetComponentInChildren<ShipControlls>();

Host.Name(rudder.gameObject, boatName);
Host.Name(door, doorName);
for (int i = 0; i < 5; i++)
{
    Engine.Step(0.5f);
}

Console.WriteLine("Rudder hover text:\n" + rudder.GetHoverText());
Console.WriteLine("Door hover text:\n" + door.GetComponent<Door>().GetHoverText());
foreach (TMP_Text label in EnemyHud.instance.m_hudRoot.GetComponentsInChildren<TMP_Text>())
{
    Console.WriteLine($"Label above the boat: \"{label.text}\" size {label.fontSize} alpha {label.alpha} at {label.transform.position}");
}
foreach (Minimap.PinData pin in Minimap.instance.m_pins.OrderBy(p => p.m_name))
{
    Console.WriteLine($"Map pin: \"{pin.m_name}\" at {pin.m_pos}, icon {pin.m_icon?.name}");
}
