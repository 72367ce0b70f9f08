/*
 * Holds an id, a project name and a name as settable properties.
 */
namespace CyteNix.Services;

public class ProjectComponent {
    public int Id {  get; set; }
    public string ProjectName {  get; set; }
    public string Name { get; set;}
}
