/*
 * Two identically shaped resolution options, each with an optional title and description and a
 * Recommended flag, for antivirus and ID-monitoring notifications.
 */
namespace RensaRix.Models;

public class AntivirusResolution
{
    public string? ResolutionTitle { get; set; }
    public string? ResolutionDescription { get; set; }
    public bool Recommended { get; set; }
}

public class IdMonitoringResolution
{
    public string? ResolutionTitle { get; set; }
    public string? ResolutionDescription { get; set; }
    public bool Recommended { get; set; }
}
