namespace Lornetec.Bind.Text;

/// <summary>
/// Five PII labels, where Person has the zero default value.
/// </summary>
public enum PiiLabel
{
    Person = 0,
    Address = 1,
    Email = 2,
    Phone = 3,
    DateOfBirth = 4,
}
