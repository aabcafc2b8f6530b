/*
 * Turns a room description object (McpRoom with its placements, loadings and distances) into a
 * CRoom model, and can then compute its category or save it as a project file. NormalizeDimensions
 * first changes the input in place, filling in or reconciling room and placement areas.
 * ValidateRequiredFields then gathers every annotation error, including those on nested objects,
 * into one ProjectBuildException. After that, placements and loadings are created and attached to
 * their parents, and distances are linked by placement name. BuildProjectFile records missing
 * calculation data as a note, while BuildRoomAndCalculate turns the same exceptions into errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using categories.BaseClasses;
using categories.Exceptions;
using categories.Objects;
using telrara.Exceptions;
using telrara.Objects;
namespace categories.ProjectBuilder
{
public static class ProjectFileBuilder
{
/// <summary>
/// Errors from BuildRoom are not caught here. Only a missing-data failure during calculation is
/// tolerated, so the file is still written with a null Category and a CalculationNote explaining
/// what is missing.
/// </summary>
public static McpProjectFileResult BuildProjectFile(McpRoom mcpRoom, string outputFolder)
{
CRoom room = BuildRoom(mcpRoom);

string category = null;
string calculationNote = null;
try
{
// Any exception outside the four missing-data types propagates and no file is written.
room.UpdateCategory();
category = room.Category.ToLocalizedString();
}
catch (Exception exception) when (IsNotEnoughDataException(exception))
{
calculationNote = DescribeMissingData(exception);
}

try
{
// CreateDirectory does nothing if the folder already exists. Only an IOException from it or from
// the writer is wrapped into ProjectBuildException.
Directory.CreateDirectory(outputFolder);
string fileName = Path.Combine(outputFolder, GetSafeFileName(mcpRoom.Name) + ".categories");
McpProjectFileWriter.Write(room, fileName);

return new McpProjectFileResult
{
Category = category,
CalculationNote = calculationNote,
FileName = fileName
};
}
catch (IOException exception)
{
throw new ProjectBuildException("Не удалось сохранить файл проекта: " + exception.Message);
}
}

public static CRoom BuildRoom(McpRoom mcpRoom)
{
// Normalization must run before validation, because the required positive Square may only exist
// once it has been computed from Length times Width.
NormalizeDimensions(mcpRoom);
ValidateRequiredFields(mcpRoom);

CRoom room = mcpRoom.GetCategoriesObject();

// The default string comparer is ordinal and case-sensitive, so "A" and "a" are different
// placements both here and when distances are resolved.
Dictionary<string, CPlacement> placementsByName = new Dictionary<string, CPlacement>();
foreach (McpPlacement mcpPlacement in mcpRoom.Placements)
{
if (string.IsNullOrWhiteSpace(mcpPlacement.Name))
throw new ProjectBuildException("У каждого участка в Placements должно быть указано наименование (Name)");
if (placementsByName.ContainsKey(mcpPlacement.Name))
throw new ProjectBuildException(
$"Наименования участков в Placements должны быть уникальными (участок \"{mcpPlacement.Name}\" указан более одного раза)");

CPlacement placement = mcpPlacement.GetCategoriesObject();
placement.setParent(room);

foreach (McpLoading mcpLoading in mcpPlacement.Loadings)
{
CLoading loading = mcpLoading.GetCategoriesObject();
loading.setParent(placement);
}

placementsByName[mcpPlacement.Name] = placement;
}

// Distances are applied only after every placement is registered, so a distance may name
// placements in any order.
ApplyPlacementDistances(mcpRoom, room, placementsByName);

return room;
}

/// <summary>
/// Validates like BuildRoom but ignores errors on the room's own Placements property and adds no
/// placements or distances. Placement items are still validated through recursion, because
/// ignoredMember is not passed down.
/// </summary>
public static CRoom BuildRoomStub(McpRoom mcpRoom)
{
NormalizeDimensions(mcpRoom);
ValidateRequiredFields(mcpRoom, ignoredMember: nameof(McpRoom.Placements));
return mcpRoom.GetCategoriesObject();
}

public static void NormalizeDimensions(McpRoom mcpRoom)
{
if (mcpRoom == null)
return;

// For example, Length 5 and Width 4 give 20. If either is missing or not positive, the result is
// null.
double? calculatedSquare = mcpRoom.Length > 0 && mcpRoom.Width > 0 ? mcpRoom.Length * mcpRoom.Width : (double?)null;

if (mcpRoom.Square is null or <= 0)
{
// This may set Square to null, which ValidateRequiredFields later reports as missing area.
mcpRoom.Square = calculatedSquare;
ApplyRoomSquareToPlacements(mcpRoom);
return;
}

// Если площадь вычислена из длины и ширины и заметно расходится с явно заданной,
// значит размеры не согласованы — продолжаем только по площади.
if (calculatedSquare is not null && Math.Abs(calculatedSquare.Value - mcpRoom.Square.Value) > mcpRoom.Square.Value * 0.05)
{
mcpRoom.Length = null;
mcpRoom.Width = null;
}

ApplyRoomSquareToPlacements(mcpRoom);
}

private static void ApplyRoomSquareToPlacements(McpRoom mcpRoom)
{
// Only placements without a positive area receive the whole room area. Placement areas that are
// given explicitly are kept.
if (mcpRoom.Square is not > 0 || mcpRoom.Placements == null)
return;

foreach (McpPlacement placement in mcpRoom.Placements)
{
if (placement != null && placement.Square is null or <= 0)
placement.Square = mcpRoom.Square;
}
}

private static bool IsNotEnoughDataException(Exception exception)
{
// These are the same four exception types that BuildRoomAndCalculate handles one by one.
return exception is ObjectIsEmptyException or PlaceDistanceNotDefinedException or PropertyIsNotDefinedException or ConfigurationNotSupportedException;
}

private static string DescribeMissingData(Exception exception)
{
if (exception is PropertyIsNotDefinedException pe)
return $"Укажите свойство «{pe.Property.DisplayName}» у объекта {pe.Property.LinkedObject.Name}";

return exception.Message;
}

/// <summary>
/// Проверяет обязательные поля по атрибутам System.ComponentModel.DataAnnotations
/// и собирает все незаполненные/некорректные поля в одно понятное сообщение.
/// ignoredMember — имя свойства помещения, ошибки по которому не учитываются.
/// </summary>
private static void ValidateRequiredFields(McpRoom mcpRoom, string ignoredMember = null)
{
List<string> errors = new List<string>();

// After normalization, a missing Square means neither an area nor both length and width were
// given.
if (mcpRoom.Square is null or <= 0)
errors.Add("у помещения не указана ни площадь, ни длина с шириной");

CollectValidationErrors(mcpRoom, "у помещения", errors, ignoredMember);

if (errors.Count > 0)
throw new ProjectBuildException("Проверьте описание: " + string.Join("; ", errors) + ".");
}

private static void CollectValidationErrors(object dto, string context, List<string> errors, string ignoredMember = null)
{
List<ValidationResult> results = new List<ValidationResult>();
// validateAllProperties makes every validation attribute count, not only Required. Failures are
// collected rather than thrown.
Validator.TryValidateObject(dto, new ValidationContext(dto), results, validateAllProperties: true);

foreach (ValidationResult result in results)
{
// A result with no member name falls back to an empty name, which finds no property and gives an
// empty label.
string memberName = result.MemberNames.FirstOrDefault() ?? "";
if (memberName == ignoredMember)
continue;

PropertyInfo property = dto.GetType().GetProperty(memberName);
// The Description attribute serves as the readable label, and the property name is used when there
// is none.
string description = property == null ? null : ((DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute)))?.Description;
string displayName = description ?? memberName;

errors.Add($"{context} не указано (или указано некорректно) «{displayName}»");
}

//рекурсия по вложенным DTO проекта (вещества, коллекции участков/нагрузок/расстояний и т.д.)
foreach (PropertyInfo property in dto.GetType().GetProperties())
{
object propertyValue = property.GetValue(dto);
// Strings are skipped because they are also IEnumerable and would otherwise be walked char by
// char.
if (propertyValue == null || propertyValue is string)
continue;

if (propertyValue is IEnumerable enumerable)
{
foreach (object item in enumerable)
{
if (IsMcpDto(item))
CollectValidationErrors(item, ChildContext(item), errors);
}
}
else if (IsMcpDto(propertyValue))
{
CollectValidationErrors(propertyValue, ChildContext(propertyValue), errors);
}
}
}

private static bool IsMcpDto(object value)
{
// A "DTO" here is any object whose type shares McpRoom's namespace.
return value != null && value.GetType().Namespace == typeof(McpRoom).Namespace;
}

private static string ChildContext(object dto)
{
string typeName = dto.GetType().Name;
// PlacementDistance is tested first because its type name also contains "Placement".
string prefix = typeName.Contains("PlacementDistance") ? "у расстояния между участками"
: typeName.Contains("Placement") ? "у участка"
: typeName.Contains("Loading") ? "у горючей нагрузки"
: typeName.Contains("Pipeline") ? "у трубопровода"
: typeName.Contains("EvaporationSurface") ? "у поверхности испарения"
: dto is McpSubstance ? "у вещества"
: "у объекта";

//для элементов с именем (участок, вещество) добавляем название — так проще понять, о каком именно шаге речь
string name = dto.GetType().GetProperty("Name")?.GetValue(dto) as string;
// Types without a Name property, or with a blank one, get the bare prefix.
return string.IsNullOrWhiteSpace(name) ? prefix : $"{prefix} «{name}»";
}

public static CRoom BuildRoomAndCalculate(McpRoom mcpRoom)
{
try
{
CRoom room = BuildRoom(mcpRoom);
room.UpdateCategory();
return room;
}
catch (ObjectIsEmptyException ex)
{
// The extra hint depends on where the object was empty: a placement without loadings or a room
// without placements. Any other source gets no hint.
string additional = ex.SourceObject is CPlacement pl ? $" У участка «{((CObject)pl).Name}» не указана горючая нагрузка (Loadings): что именно там хранится и в каком количестве." :
ex.SourceObject is CRoom rm ? $" У помещения «{((CObject)rm).Name}» не указаны участки размещения горючей нагрузки (Placements)." : string.Empty;

throw new ProjectBuildException("Ошибка при расчете: " + ex.Message + "." + additional);
}
catch (PlaceDistanceNotDefinedException ex)
{
throw new ProjectBuildException("Ошибка при расчете: " + ex.Message + ". " +
"Заполните PlacementDistances так, чтобы у каждого участка из Placements было указано хотя бы одно расстояние до соседнего участка, м");
}
catch (PropertyIsNotDefinedException ex)
{
IProperty prop = ex.Property;
throw new ProjectBuildException($"Недостаточно данных. Укажите свойство «{prop.DisplayName}» у объекта {prop.LinkedObject.Name}");
}
catch (ConfigurationNotSupportedException ex)
{
throw new ProjectBuildException("Ошибка при расчете: " + ex.Message);
}
}

private static void ApplyPlacementDistances(McpRoom mcpRoom, CRoom room, Dictionary<string, CPlacement> placementsByName)
{
if (mcpRoom.PlacementDistances == null)
return;

foreach (McpPlacementDistance distance in mcpRoom.PlacementDistances)
{
if (string.IsNullOrEmpty(distance.Placement1) || string.IsNullOrEmpty(distance.Placement2))
throw new ProjectBuildException("В PlacementDistances для каждого расстояния должны быть указаны наименования обоих участков (Placement1 и Placement2)");

if (!placementsByName.TryGetValue(distance.Placement1, out CPlacement placement1))
throw new ProjectBuildException($"В PlacementDistances указан участок \"{distance.Placement1}\", которого нет среди Placements");
if (!placementsByName.TryGetValue(distance.Placement2, out CPlacement placement2))
throw new ProjectBuildException($"В PlacementDistances указан участок \"{distance.Placement2}\", которого нет среди Placements");

// Objects are compared by reference. The same name on both sides resolves to the same placement
// and is rejected.
if (placement1 == placement2)
throw new ProjectBuildException($"В PlacementDistances расстояние должно указываться между разными участками (указано: \"{distance.Placement1}\" — \"{distance.Placement2}\")");

// Placements are linked by their ids, not by their names.
room.setDistance(placement1.getId(), placement2.getId(), distance.Distance);
}
}

private static string GetSafeFileName(string name)
{
if (string.IsNullOrWhiteSpace(name))
return "Проект";

// For example, "a/b " becomes "a_b" after replacement and trimming.
foreach (char invalidChar in Path.GetInvalidFileNameChars())
name = name.Replace(invalidChar, '_');

return name.Trim();
}
}
}
