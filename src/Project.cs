/*
 * A plain data holder for one project, with every field stored as a string. AddProjectWindow fills
 * it from form input and edits the same instance in place.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

public class Project
{
    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Holds formatted text, not a DateTime. AddProjectWindow writes it with the pattern "dd MMMM,
    /// yyyy hh:mm:ss tt" in the invariant culture.
    /// </summary>
    public string DateCreated { get; set; }
    /// <summary>
    /// Stays null for a newly added project and is set only when an existing project is edited.
    /// </summary>
    public string UpdatedAt { get; set; }
    public string Version { get; set; }
    public string Owner { get; set; }
    public string Helpers { get; set; }
    public string Language { get; set; }
    public string Framework { get; set; }
    public string Libraries { get; set; }
    public string ShortcutPath { get; set; }
    public string IconText { get; set; }
    public string CodePath { get; set; }
    public string Category { get; set; }
    public string Status { get; set; }
    public string Notes { get; set; }
    public string Tags { get; set; }
    public string GitHubUrl { get; set; }
    public string DocumentationPath { get; set; }
    public string LastLaunch { get; set; }  // e.g. "11 May, 2026 01:15:00 AM"
}
