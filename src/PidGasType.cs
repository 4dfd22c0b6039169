namespace BRAVANIA.UI.Controls;

/// <summary>Gas carried by a P&amp;ID flow pipe; selects the pipe's stroke colour.</summary>
public enum PidGasType
{
    CarrierGas,
    MO,
    N2,
    Hydride,
    Exhaust
}
