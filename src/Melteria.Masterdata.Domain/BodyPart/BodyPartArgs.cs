/*
 * Body part create, update and filter inputs that reuse the lookup argument shapes unchanged.
 */
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.BodyPart;

public class CreateBodyPartArgs : CreateLookupArgs;

public class UpdateBodyPartArgs : UpdateLookupArgs;

public class BodyPartCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs;
