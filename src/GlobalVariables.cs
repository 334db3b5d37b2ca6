/*
 * Editor-made asset of flags and a button count (default 3), which GlobalVariablesManager loads
 * from Resources under the name GlobalVariables.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GlobalVariables", menuName = "ScriptableObjects/GlobalVariables", order = 1)]
public class GlobalVariables : ScriptableObject
{
    public bool _showLogs;
    public bool _noDeviceMode;
    public bool _simulateDeviceButtons;
    public int _numberButtonsToShow = 3;
}
