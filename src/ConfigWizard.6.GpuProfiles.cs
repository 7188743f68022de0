/*
 * Groups the hardware profiles held on ConfigWizard under a nested static class, with one
 * read-only property per profile that forwards to the matching ConfigWizard member.
 */
using Spectre.Console;

using static Cyvivex.Types;

namespace Cyvivex
{
    public static partial class ConfigWizard
    {

    public static class GpuProfiles
    {
    /// <summary>
    /// Each property is expression-bodied, so it returns whatever its ConfigWizard member holds
    /// when read, not a copy taken at startup.
    /// </summary>
    public static HardwareProfile rtx4090  => ConfigWizard.rtx4090Profile;
    public static HardwareProfile rtx4080  => ConfigWizard.rtx4080Profile;
    public static HardwareProfile rtx4070  => ConfigWizard.rtx4070Profile;
    public static HardwareProfile rtx3060  => ConfigWizard.rtx3060Profile;
    public static HardwareProfile rtx3050  => ConfigWizard.rtx3050Profile;
    public static HardwareProfile gtx1660  => ConfigWizard.gtx1660Profile;
    public static HardwareProfile cpuOnly  => ConfigWizard.cpuOnlyProfile;
    public static HardwareProfile unknownCuda => ConfigWizard.unknownCudaProfile;
    }
    }
}
