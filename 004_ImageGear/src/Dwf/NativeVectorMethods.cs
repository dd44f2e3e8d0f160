/*
 * Declares the managed entry points into a native vector-graphics library. Each static extern
 * method is bound by its entry-point name to the DLL named in LibraryName, and two pointer-width
 * structs carry draw rectangles and crop boxes. Native objects such as data, drawings, views,
 * entities, layers, containers, fonts and gradients never enter managed memory. Callers hold them
 * as nint handles returned by create, get or find calls and pass them back into later calls. All
 * but four functions return an int status and hand results back through ref or out parameters or
 * caller-allocated arrays; GpbVectPaletteGet returns an nint and three functions return void, so
 * those give no status. Strings go out either as runtime-marshaled ANSI copies or as byte arrays
 * the caller has already encoded.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Strings;
using ImageGear.Vector;
using ႳႳႳ;
namespace Dwf
{
    /// <summary>
    /// Every member is a const, a static field, a nested struct or a static extern, so the class
    /// holds no per-instance state and works as a grouping only. The runtime loads the DLL on the
    /// first call to any extern here, not when the class is loaded. A missing DLL therefore
    /// surfaces as DllNotFoundException at that first call. A missing export surfaces as
    /// EntryPointNotFoundException only when that particular method is first invoked, so a bad
    /// entry-point string can go unnoticed until its method runs.
    /// </summary>
    internal class NativeVectorMethods
    {
        /// <summary>
        /// Because this is a const, the compiler writes its value into every DllImport attribute
        /// below, so changing it rebinds all of them at once. The name is resolved through the
        /// platform's normal library search at first call.
        /// </summary>
        internal const string LibraryName = "igvect19nu.dll";

        /// <summary>
        /// Evaluated once, during type initialization, from a lookup keyed by a fixed number. If
        /// the lookup throws, the failure shows up as a TypeInitializationException when these
        /// static fields are first read.
        /// </summary>
        internal static string ConfigText = App.Plotting.LineNames.GetString(1539843557);

        /// <summary>
        /// Repeats the same keyed lookup as ConfigText instead of reading that field, then pairs
        /// the result with the library version string from ImageGear.Core. Textual order guarantees
        /// ConfigText is initialized first, though neither field depends on the other.
        /// </summary>
        internal static LicenseInfo VersionInfo = new LicenseInfo(App.Plotting.LineNames.GetString(1539843557), ImageGear.Core.ImGearVersion.VersionString);

        /// <summary>
        /// Passed by ref to the draw calls, so the native side receives a pointer to four
        /// consecutive fields in declared order. Structs default to sequential layout, and each
        /// nint field is 8 bytes in a 64-bit process and 4 bytes in a 32-bit one. Reordering,
        /// adding or retyping fields would shift what the native side reads.
        /// </summary>
        internal struct IntRect
        {
            /// <summary>
            /// Declared as nint rather than int, so an int assigned here widens without loss and
            /// the field keeps the pointer width the layout depends on.
            /// </summary>
            public nint x;
            public nint y;
            public nint width;
            public nint height;
        }

        /// <summary>
        /// Has the same size and layout as IntRect but is a separate type, so the compiler rejects
        /// an IntRect where GprVectDataCrop expects an IntBox. The four fields are likewise read by
        /// pointer, in declared order and at pointer width.
        /// </summary>
        internal struct IntBox
        {
            public nint left;
            public nint top;
            public nint right;
            public nint bottom;
        }

// DataHandle
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_data_create")]
        public static extern int DataCreate(ref nint data);
        /// <summary>
        /// Reads source by value and writes a new handle into destination. Because destination is
        /// ref rather than out, C# requires it to be assigned before the call, and whatever it
        /// holds is also passed in. Check the returned status before using the handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_data_copy")]
        public static extern int DataCopy(nint source, ref nint destination);
        /// <summary>
        /// The handle is taken by value, so the caller's variable still holds the old pointer after
        /// the call. Clear it yourself so it is not passed to another function here afterwards.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_data_destroy")]
        public static extern int DataDestroy(nint data);
// FloatContainer
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_get_count")]
        public static extern int DblContGetCount(nint container, ref int count);
        /// <summary>
        /// Each call passes one 32-bit float across the native boundary, so loading N values costs
        /// N transitions. DblContGetCount reports how many values the container holds.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_add_value")]
        public static extern int DblContAddValue(nint container, float value);
        /// <summary>
        /// The index is a plain int with no managed bounds check. Any range checking happens
        /// natively and comes back only through the returned status.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_insert_value")]
        public static extern int DblContInsertValue(nint container, int index, float value);
        /// <summary>
        /// The native side gets a pointer to the caller's float. Read the variable only after
        /// checking the status, since a failed call gives no guarantee it was written.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_get_value")]
        public static extern int DblContGetValue(nint container, int index, ref float value);
        /// <summary>
        /// Overwrites the value at an existing index, whereas DblContInsertValue adds a new entry
        /// at the index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_set_value")]
        public static extern int DblContSetValue(nint container, int index, float value);
        /// <summary>
        /// Removal is by index, not by value. To drop a particular number, first find its index
        /// with DblContGetValue.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_remove_value")]
        public static extern int DblContRemoveValue(nint container, int index);
        /// <summary>
        /// Takes only the container handle, so it needs no count or range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_dblcont_clear")]
        public static extern int DblContClear(nint container);
// vector_font
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_get_typeface")]
        public static extern int FontGetTypeface(nint font, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// Weight comes back as an int. DrwngCreateFont and DrwngDetectFont take the same int
        /// weight, together with italic and isVector ints, so values read from an existing font can
        /// be fed back to find or build a matching one.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_get_weight")]
        public static extern int FontGetWeight(nint font, ref int value);
        /// <summary>
        /// The flag is read into an int rather than a bool, so the caller does its own comparison.
        /// It lines up with the int isVector argument of DrwngCreateFont.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_is_vector")]
        public static extern int FontIsVector(nint font, ref int value);
        /// <summary>
        /// Italic is returned as an int flag, in the same form DrwngCreateFont and DrwngDetectFont
        /// accept for their italic argument.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_is_italic")]
        public static extern int FontIsItalic(nint font, ref int value);
        /// <summary>
        /// Returns a glyph handle by position. FontGetGlyphCount gives the number of positions a
        /// caller can iterate.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_get_glyph")]
        public static extern int FontGetGlyph(nint font, int index, ref nint glyph);
        /// <summary>
        /// The count written here is the upper bound to use when looping over FontGetGlyph.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_get_glyphcount")]
        public static extern int FontGetGlyphCount(nint font, ref int count);
        /// <summary>
        /// Sets only the count. No glyph data is passed, so the glyph handles themselves come from
        /// FontGetGlyph afterwards.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_font_set_glyphcount")]
        public static extern int FontSetGlyphCount(nint font, int count);
// vector_rotation
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_add_angle")]
        public static extern int RotationAddAngle(nint rotation, ImGearVectDir direction, float angle);
        /// <summary>
        /// Takes the rotation axis as three separate floats, unlike RotationAddAngle, which picks
        /// the axis from the ImGearVectDir enum. Use this overload for an axis the enum cannot
        /// name.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_add_angle_ex")]
        public static extern int RotationAddAngleEx(nint rotation, float angle, float x, float y, float z);
        /// <summary>
        /// The axis is chosen by ImGearVectDir, which is marshaled as its underlying integer. The
        /// angle is written through a pointer to the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_get_angle")]
        public static extern int RotationGetAngle(nint rotation, ImGearVectDir direction, ref float angle);
        /// <summary>
        /// The float array is passed as a bare pointer with no length. The caller must allocate at
        /// least as many elements as the native side reads, because a short array lets it read past
        /// the end.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_add_matrix")]
        public static extern int RotationAddMatrix(nint rotation, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// Float arrays are blittable, so the marshaler pins the caller's array and the native side
        /// writes into it directly. The array must be allocated, at full size, before the call.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_get_matrix")]
        public static extern int RotationGetMatrix(nint rotation, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// Replaces the matrix, whereas RotationAddMatrix adds one. The same sizing rule applies,
        /// since only a pointer is passed.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_rotation_set_matrix")]
        public static extern int RotationSetMatrix(nint rotation, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
// vector_linetype
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_linetype_get_pattern")]
        public static extern int LinetypeGetPattern(nint lineType, ref int pattern);
        /// <summary>
        /// The int pattern from LinetypeGetPattern and the float length read here are the same pair
        /// of arguments DrwngGetLineTypeIndex takes. An existing line type's values can therefore
        /// be used to look up its index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_linetype_get_patternlen")]
        public static extern int LinetypeGetPatternLen(nint lineType, ref float length);
// vector_filltype
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_filltype_get_pattern")]
        public static extern int FilltypeGetPattern(nint fillType, ref ImGearVectFillPattern pattern);
        /// <summary>
        /// The pattern and material read from a fill type match the arguments of
        /// DrwngGetFillTypeIndex, so a fill type can be located again by its values.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_filltype_get_material")]
        public static extern int FilltypeGetMaterial(nint fillType, ref int material);
        /// <summary>
        /// Returns a hatch handle rather than hatch data. Its lines are read through
        /// HatchGetLineCount and HatchGetLine.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_filltype_get_vecthatch")]
        public static extern int FilltypeGetVectHatch(nint fillType, ref nint hatch);
        /// <summary>
        /// Returns a gradient handle. Its stops, matrix and vectors are read and changed through
        /// the Gradient functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_filltype_get_gradient")]
        public static extern int FilltypeGetGradient(nint fillType, ref nint gradient);
// vector_hatchline
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_get_basepoint_ex1")]
        public static extern int HatchlineGetBasepointEx1(nint hatchLine, ref ImGearVectorPoint2D point);
        /// <summary>
        /// The point goes by ref even though it is an input, so the native side receives a pointer
        /// to the caller's struct. Only a variable can be passed, not an expression.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_set_basepoint_ex1")]
        public static extern int HatchlineSetBasepointEx1(nint hatchLine, ref ImGearVectorPoint2D point);
        /// <summary>
        /// The offset is written into the caller's 2D point through a pointer. Read it only after a
        /// successful status.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_get_offset_ex1")]
        public static extern int HatchlineGetOffsetEx1(nint hatchLine, ref ImGearVectorPoint2D offset);
        /// <summary>
        /// The setter takes the offset by ref, matching HatchlineSetBasepointEx1, unlike the angle
        /// setter that follows, which takes its value directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_set_offset_ex1")]
        public static extern int HatchlineSetOffsetEx1(nint hatchLine, ref ImGearVectorPoint2D offset);
        /// <summary>
        /// The angle is written through a pointer to the caller's float. Its unit is not stated by
        /// this declaration.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_get_lineangle")]
        public static extern int HatchlineGetLineAngle(nint hatchLine, ref float angle);
        /// <summary>
        /// The angle is passed by value, so a literal or an expression can be used here, unlike the
        /// point setters.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_set_lineangle")]
        public static extern int HatchlineSetLineAngle(nint hatchLine, float angle);
        /// <summary>
        /// Returns a handle rather than pattern values. Reading its contents takes further calls on
        /// that handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatchline_get_pattern")]
        public static extern int HatchlineGetPattern(nint hatchLine, ref nint pattern);
// vector_hatch
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatch_get_linecount")]
        public static extern int HatchGetLineCount(nint hatch, ref int count);
        /// <summary>
        /// Creates a new line inside the hatch and writes its handle out. That handle can then be
        /// filled in with the Hatchline setters.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatch_create_line")]
        public static extern int HatchCreateLine(nint hatch, ref nint line);
        /// <summary>
        /// Looks a line up by position. HatchGetLineCount gives the range of positions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatch_get_line")]
        public static extern int HatchGetLine(nint hatch, int index, ref nint line);
        /// <summary>
        /// Deletes by position, not by handle, so the index must be found first if the caller only
        /// holds a line handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_hatch_delete_line")]
        public static extern int HatchDeleteLine(nint hatch, int index);
// vector_gradient
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_type")]
        public static extern int DataCreate(nint gradient, ref ImGearVectGradientType type);
        /// <summary>
        /// The caller allocates the byte buffer and passes its capacity in size. Passing more than
        /// buffer.Length lets the native side write past the array. The name comes back as raw
        /// bytes for the caller to decode, for example with System.Text.Encoding, trimming at the
        /// first zero byte if the string is terminated.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_name")]
        public static extern int GradientGetName(nint gradient, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// The stop count written here bounds the index accepted by the stop getters and setters
        /// below.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_stopcount")]
        public static extern int GradientGetStopCount(nint gradient, ref int count);
        /// <summary>
        /// The enum is marshaled as its underlying integer and written through a pointer to the
        /// caller's variable.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_spreadmethod")]
        public static extern int GradientGetSpreadMethod(nint gradient, ref ImGearVectGradientSpreadMethod method);
        /// <summary>
        /// Takes the spread method by value, so the enum value is passed directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_set_spreadmethod")]
        public static extern int GradientSetSpreadMethod(nint gradient, ImGearVectGradientSpreadMethod method);
        /// <summary>
        /// Same matrix convention as the other matrix getters: a preallocated float array is pinned
        /// and filled in place.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_matrix")]
        public static extern int GradientGetMatrix(nint gradient, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// Passes the caller's array as a pointer with no length, so it must hold every element the
        /// native side reads.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_set_matrix")]
        public static extern int GradientSetMatrix(nint gradient, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// The color struct is passed by value here, whereas EntSetDrawColor and EntSetFillColor
        /// take their color by ref. A gradient stop is defined by an offset and a color.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_add_stop")]
        public static extern int GradientAddStop(nint gradient, float offset, ImGearVectorColorEx color);
        /// <summary>
        /// Removes one stop by position. Later positions may change, so re-read the count after
        /// removing.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_remove_stop")]
        public static extern int GradientRemoveStop(nint gradient, int index);
        /// <summary>
        /// Reads the offset of the stop at the given index into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_stopoffset")]
        public static extern int GradientGetStopOffset(nint gradient, int index, ref float offset);
        /// <summary>
        /// Changes only the offset of an existing stop and leaves its color as it was.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_set_stopoffset")]
        public static extern int GradientSetStopOffset(nint gradient, int index, float offset);
        /// <summary>
        /// The color is returned through a pointer to the caller's struct, whereas its setter takes
        /// the struct by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_get_stopcolor")]
        public static extern int GradientGetStopColor(nint gradient, int index, ref ImGearVectorColorEx color);
        /// <summary>
        /// Changes only the color of an existing stop. The index must refer to a stop that already
        /// exists.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_set_stopcolor")]
        public static extern int GradientSetStopColor(nint gradient, int index, ImGearVectorColorEx color);
        /// <summary>
        /// Three outputs come back from one call: start and end points and an int userSpace flag.
        /// All three are ref, so each must be a variable that is assigned beforehand.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_linear_get_vector")]
        public static extern int GradientLinearGetVector(nint gradient, ref ImGearVectorPoint3D start, ref ImGearVectorPoint3D end, ref int userSpace);
        /// <summary>
        /// The setter takes both points by value and userSpace as a plain int, so no variables are
        /// needed.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_linear_set_vector")]
        public static extern int GradientLinearSetVector(nint gradient, ImGearVectorPoint3D start, ImGearVectorPoint3D end, int userSpace);
        /// <summary>
        /// A radial gradient is described by a center, a focus, a float radius and the same
        /// userSpace flag as the linear form. All four are written through pointers.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_radial_get_vector")]
        public static extern int GradientRadialGetVector(nint gradient, ref ImGearVectorPoint3D center, ref ImGearVectorPoint3D focus, ref float radius, ref int userSpace);
        /// <summary>
        /// Sets all radial values in one call. Points are copied by value, and radius and userSpace
        /// are passed directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_gradient_radial_set_vector")]
        public static extern int GradientRadialSetVector(nint gradient, ImGearVectorPoint3D center, ImGearVectorPoint3D focus, float radius, int userSpace);
// vectorcont
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_init")]
        public static extern int VertexContInit(nint container, int count);
        /// <summary>
        /// The vertex is passed by pointer to the caller's struct. VertexContCreateVertexEx1
        /// instead returns the new vertex's index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_create_vertex")]
        public static extern int VertexContCreateVertex(nint container, ref ImGearVectorVertex vertex);
        /// <summary>
        /// Returns a handle to the vertex. VertexContGetVertexValue copies the same vertex into a
        /// managed struct instead.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_vertex")]
        public static extern int VertexContGetVertex(nint container, int index, ref nint vertex);
        /// <summary>
        /// The count written here bounds the index for the vertex getters and setters.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_count")]
        public static extern int VertexContGetCount(nint container, ref int count);
        /// <summary>
        /// Empties the container through its handle. No count or range is given.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_clear")]
        public static extern int VertexContClear(nint container);
        /// <summary>
        /// Both the attribute selector and the value are ref, so the native side can write to both.
        /// Each must be a variable the caller has assigned.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_attrib_ex1")]
        public static extern int VertexContGetAttribEx1(nint container, int index, ref ImGearVectVertexData data, ref float value);
        /// <summary>
        /// In the setter, the selector enum and the float value are both passed by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_set_attrib_ex1")]
        public static extern int VertexContSetAttribEx1(nint container, int index, ImGearVectVertexData data, float value);
        /// <summary>
        /// Identifies the vertex by a ref to a vertex struct rather than by index.
        /// VertexContGetHiddenEx1 is the index-based form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_hidden")]
        public static extern int VertexContGetHidden(nint container, ref ImGearVectorVertex vertex, ref int hidden);
        /// <summary>
        /// The hidden flag is a plain int, and the vertex is again identified by a pointer to the
        /// caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_set_hidden")]
        public static extern int VertexContSetHidden(nint container, ref ImGearVectorVertex vertex, int hidden);
// vectorlayer
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_name")]
        public static extern int LayerGetName(nint layer, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// The runtime marshals the string as a null-terminated ANSI copy and frees that copy when
        /// the call returns. Characters outside the system ANSI code page may be replaced during
        /// conversion.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_name")]
        public static extern int LayerSetName(nint layer, [MarshalAs(UnmanagedType.LPStr)] string name);
        /// <summary>
        /// Hidden comes back as an int flag rather than a bool.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_hidden")]
        public static extern int LayerGetHidden(nint layer, ref int hidden);
        /// <summary>
        /// Takes the hidden flag as a plain int, the same form LayerGetHidden returns.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_hidden")]
        public static extern int LayerSetHidden(nint layer, int hidden);
        /// <summary>
        /// Flags come back as a single int. EntGetAttribFlags is the entity-side counterpart.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_attribflags")]
        public static extern int LayerGetAttribFlags(nint layer, ref int flags);
        /// <summary>
        /// The ImGearVectAttrib value selects which attribute is looked up, and the result is a
        /// handle to it.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_attrib")]
        public static extern int LayerGetAttrib(nint layer, ImGearVectAttrib attrib, ref nint value);
        /// <summary>
        /// Creates the selected attribute on the layer and writes the new attribute's handle out,
        /// in the same form LayerGetAttrib returns.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_create_attrib")]
        public static extern int LayerCreateAttrib(nint layer, ImGearVectAttrib attrib, ref nint value);
        /// <summary>
        /// Removes the attribute named by the selector. Handles previously obtained for it should
        /// not be used again.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_remove_attrib")]
        public static extern int LayerRemoveAttrib(nint layer, ImGearVectAttrib attrib);
        /// <summary>
        /// Takes an existing layer handle. The layer is obtained elsewhere, for example from
        /// DrwngCreateLayer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layercont_add_layer")]
        public static extern int LayerContAddLayer(nint container, nint layer);
        /// <summary>
        /// Looks a layer up by position. LayerContGetCount gives the range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layercont_get_layer")]
        public static extern int LayerContGetLayer(nint container, int index, ref nint layer);
        /// <summary>
        /// Unlike DrwngFindLayer, the name here is an nint, so the caller must marshal it to
        /// unmanaged memory itself, for example with Marshal.StringToHGlobalAnsi, and free that
        /// memory after the call returns.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layercont_find_layer")]
        public static extern int LayerContFindLayer(nint container, nint name, ref nint layer);
        /// <summary>
        /// Removes by position and takes no layer handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layercont_remove_layer")]
        public static extern int LayerContRemoveLayer(nint container, int index);
        /// <summary>
        /// The count written here bounds the index for LayerContGetLayer and LayerContRemoveLayer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layercont_get_count")]
        public static extern int LayerContGetCount(nint container, ref int count);
// vectorlight
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_enabled")]
        public static extern int LightSetEnabled(nint light, int enabled);
        /// <summary>
        /// Reads the enabled flag as an int. LightSetEnabled takes the same int form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_enabled")]
        public static extern int LightGetEnabled(nint light, ref int enabled);
        /// <summary>
        /// The float array is passed as a bare pointer with no element count. The caller must size
        /// it for everything the native side reads.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_position")]
        public static extern int LightSetPosition(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// The array is pinned and filled in place, so it must be allocated before the call and its
        /// contents read afterwards.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_position")]
        public static extern int LightGetPosition(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Direction uses the same array convention as position. The native side decides how many
        /// elements it reads.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_direction")]
        public static extern int LightSetDirection(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Writes into the caller's preallocated float array. Check the status before trusting the
        /// contents.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_direction")]
        public static extern int LightGetDirection(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// The ambient term is passed as a float array pointer, the same way as position and
        /// direction.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_ambient")]
        public static extern int LightSetAmbient(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Fills the caller's preallocated array with the ambient values.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_ambient")]
        public static extern int LightGetAmbient(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// The diffuse term is set through an array pointer with no length argument.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_diffuse")]
        public static extern int LightSetDiffuse(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Fills the caller's preallocated array with the diffuse values.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_diffuse")]
        public static extern int LightGetDiffuse(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// The specular term follows the same array convention as ambient and diffuse.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_specular")]
        public static extern int LightSetSpecular(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Fills the caller's preallocated array with the specular values.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_specular")]
        public static extern int LightGetSpecular(nint light, [MarshalAs(UnmanagedType.LPArray)] float[] values);
        /// <summary>
        /// Unlike the color and position setters, the exponent is a single float passed by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_exponent")]
        public static extern int LightSetExponent(nint light, float value);
        /// <summary>
        /// Writes the exponent through a pointer to the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_exponent")]
        public static extern int LightGetExponent(nint light, ref float value);
        /// <summary>
        /// The cutoff is a single float passed by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_cutoff")]
        public static extern int LightSetCutoff(nint light, float value);
        /// <summary>
        /// Writes the cutoff through a pointer to the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_cutoff")]
        public static extern int LightGetCutoff(nint light, ref float value);
        /// <summary>
        /// Three attenuation coefficients are passed together as separate floats, in the order
        /// constant, linear, quadratic.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_set_attenuation")]
        public static extern int LightSetAttenuation(nint light, float constant, float linear, float quadratic);
        /// <summary>
        /// Reads all three coefficients in one call. Each ref must be an assigned variable, and
        /// their order matches the setter.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_light_get_attenuation")]
        public static extern int LightGetAttenuation(nint light, ref float constant, ref float linear, ref float quadratic);
// vectormeshobj
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_meshobj_get_dimensions")]
        public static extern int MeshObjGetDimensions(nint mesh, ref int m, ref int n);
        /// <summary>
        /// The point array is passed as a bare pointer alongside m and n, which come from
        /// MeshObjGetDimensions. The array must be large enough for everything the native side
        /// writes for those dimensions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_meshobj_get_points")]
        public static extern int MeshObjGetPoints(nint mesh, [MarshalAs(UnmanagedType.LPArray)] ImGearVectorPoint3D[] points, int m, int n);
        /// <summary>
        /// Reports as an int whether normals are in use. The normals themselves are read with
        /// MeshObjGetNormals.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_meshobj_get_usenormals")]
        public static extern int MeshObjGetUseNormals(nint mesh, ref int useNormals);
        /// <summary>
        /// Uses the same sizing rule as MeshObjGetPoints: a preallocated ImGearVectorPoint3D array
        /// and the mesh's m and n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_meshobj_get_normals")]
        public static extern int MeshObjGetNormals(nint mesh, [MarshalAs(UnmanagedType.LPArray)] ImGearVectorPoint3D[] normals, int m, int n);
// vectorentity
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_type")]
        public static extern int EntGetType(nint entity, ref ImGearVectEntities type);
        /// <summary>
        /// The ID is copied into the caller's byte buffer up to size bytes, and the caller decodes
        /// it. Passing more than buffer.Length lets the native side write past the array.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_ID")]
        public static extern int EntGetId(nint entity, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// The ID goes out as a temporary null-terminated ANSI copy. DrwngFindEntityIndex searches
        /// by the same kind of string.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_ID")]
        public static extern int EntSetId(nint entity, [MarshalAs(UnmanagedType.LPStr)] string id);
        /// <summary>
        /// Writes out the handle of the layer the entity is on.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_layer")]
        public static extern int EntGetLayer(nint entity, ref nint layer);
        /// <summary>
        /// Assigns the entity to a layer by handle. The handle comes from DrwngCreateLayer,
        /// DrwngGetLayer, DrwngFindLayer or the layer-container functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_layer")]
        public static extern int EntSetLayer(nint entity, nint layer);
        /// <summary>
        /// The bounds are written into the caller's struct through a pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_minmax")]
        public static extern int EntGetMinMax(nint entity, ref ImGearVectorMinMax minMax);
        /// <summary>
        /// Both handles are taken by value, so the destination entity must already exist. The call
        /// does not create one.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_copy_to")]
        public static extern int EntCopyTo(nint entity, nint destination);
        /// <summary>
        /// Takes only the handle. No flag value is passed, so the call can only set the state, not
        /// clear it.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_dirty")]
        public static extern int EntSetDirty(nint entity);
        /// <summary>
        /// Selected is read as an int flag, the same form EntSetSelected takes.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_selected")]
        public static extern int EntGetSelected(nint entity, ref int selected);
        /// <summary>
        /// Passes the selected flag as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_selected")]
        public static extern int EntSetSelected(nint entity, int selected);
        /// <summary>
        /// Deleted is read as an int flag, the same form EntSetDeleted takes.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_deleted")]
        public static extern int EntGetDeleted(nint entity, ref int deleted);
        /// <summary>
        /// Marks or unmarks deletion with an int flag. DrwngDeleteEntity is a separate call.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_deleted")]
        public static extern int EntSetDeleted(nint entity, int deleted);
        /// <summary>
        /// Returns the entity's attribute flags as one int, like LayerGetAttribFlags does for
        /// layers.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_attribflags")]
        public static extern int EntGetAttribFlags(nint entity, ref int flags);
        /// <summary>
        /// The selector chooses which attribute is read, and the result is a handle to it.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_attrib")]
        public static extern int EntGetAttrib(nint entity, ImGearVectAttrib attrib, ref nint value);
        /// <summary>
        /// Creates the selected attribute on the entity and writes out its handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_create_attrib")]
        public static extern int EntCreateAttrib(nint entity, ImGearVectAttrib attrib, ref nint value);
        /// <summary>
        /// Removes the selected attribute. Handles previously obtained for it should not be used
        /// afterwards.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_remove_attrib")]
        public static extern int EntRemoveAttrib(nint entity, ImGearVectAttrib attrib);
        /// <summary>
        /// The count travels separately from the array, so it must not exceed points.Length,
        /// because the native side only receives a pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_cliprgn")]
        public static extern int EntSetClipRgn(nint entity, [MarshalAs(UnmanagedType.LPArray)] ImGearVectorPoint3D[] points, int count);
        /// <summary>
        /// The size written here is what the caller needs in order to allocate the array for
        /// EntGetClipRgnData.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_cliprgnsize")]
        public static extern int EntGetClipRgnSize(nint entity, ref int size);
        /// <summary>
        /// No length is passed, so the array must first be allocated from the size
        /// EntGetClipRgnSize reports. Calling it with a smaller array lets the native side write
        /// past the end.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_cliprgndata")]
        public static extern int EntGetClipRgnData(nint entity, [MarshalAs(UnmanagedType.LPArray)] ImGearVectorPoint3D[] points);
        /// <summary>
        /// Adds to the clip region using a path handle, whereas EntSetClipRgn sets the region from
        /// a point array.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_cliprgn_add_path")]
        public static extern int EntClipRgnAddPath(nint entity, nint path);
        /// <summary>
        /// Sets the matrix from a float array passed as a bare pointer. The array must hold every
        /// element the native side reads.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_matrix")]
        public static extern int EntSetMatrix(nint entity, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// Fills a preallocated, pinned float array in place with the entity's matrix.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_matrix")]
        public static extern int EntGetMatrix(nint entity, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// premultiply is an int flag rather than a bool. The same flag appears on EntScale,
        /// EntRotate, ViewRotate and ViewRotateEx1.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_move")]
        public static extern int EntMove(nint entity, float x, float y, float z, int premultiply);
        /// <summary>
        /// Scale factors are passed per axis as three floats, with the same premultiply flag as
        /// EntMove.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_scale")]
        public static extern int EntScale(nint entity, float x, float y, float z, int premultiply);
        /// <summary>
        /// The rotation axis is given as three floats after the angle, unlike ViewRotate, which
        /// names the axis with ImGearVectDir.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_rotate")]
        public static extern int EntRotate(nint entity, float angle, float x, float y, float z, int premultiply);
        /// <summary>
        /// The size written here tells the caller how large an array to allocate for
        /// EntGetCacheData.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_cache_size")]
        public static extern int EntGetCacheSize(nint entity, ref int size);
        /// <summary>
        /// No length is passed, so the float array must be allocated from the size EntGetCacheSize
        /// reports first. The array is pinned and filled in place.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_cache_data")]
        public static extern int EntGetCacheData(nint entity, [MarshalAs(UnmanagedType.LPArray)] float[] data);
        /// <summary>
        /// The count bounds the index for EntContGetEntity and EntContRemoveEntity.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_entcont_get_count")]
        public static extern int EntContGetCount(nint container, ref int count);
        /// <summary>
        /// Adds an existing entity by handle. The entity is created elsewhere, for example with
        /// DrwngCreateEntity.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_entcont_add_entity")]
        public static extern int EntContAddEntity(nint container, nint entity);
        /// <summary>
        /// Removes by position, so a caller holding a handle can use EntContGetIndex first to find
        /// the position.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_entcont_remove_entity")]
        public static extern int EntContRemoveEntity(nint container, int index);
        /// <summary>
        /// Looks an entity up by position and writes its handle out.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_entcont_get_entity")]
        public static extern int EntContGetEntity(nint container, int index, ref nint entity);
        /// <summary>
        /// The reverse of EntContGetEntity: maps a handle back to its position in the container.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_entcont_get_index")]
        public static extern int EntContGetIndex(nint container, nint entity, ref int index);

        //vectorblock
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_block_get_entitycont")]
        public static extern int BlockGetEntityCont(nint block, ref nint container);
        /// <summary>
        /// The block name is copied into a caller-owned byte buffer of capacity size, which must
        /// not exceed buffer.Length.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_block_get_name")]
        public static extern int BlockGetName(nint block, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// The name goes out as a temporary ANSI copy made by the runtime.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_block_set_name")]
        public static extern int BlockSetName(nint block, [MarshalAs(UnmanagedType.LPStr)] string name);
// vector_insertion
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_insertion_get_blockref")]
        public static extern int InsertionGetBlockRef(nint insertion, ref nint block);
        /// <summary>
        /// Points the insertion at a block by handle. InsertionGetBlockRef reads it back.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_insertion_set_blockref")]
        public static extern int InsertionSetBlockRef(nint insertion, nint block);
// vector_easyline
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_get_startpointptr")]
        public static extern int EasyLineGetStartPointPtr(nint line, ref nint point);
        /// <summary>
        /// Returns a pointer into native memory rather than a value. Reading through it needs
        /// something like Marshal.PtrToStructure. EasyLineGetEndPoint copies the value out instead.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_get_endpointptr")]
        public static extern int EasyLineGetEndPointPtr(nint line, ref nint point);
// vector_solid
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_solid_get_point")]
        public static extern int SolidGetPoint(nint solid, int index, ref ImGearVectorPoint3D point);
        /// <summary>
        /// The index selects which point of the solid is written, and the point is passed by
        /// pointer to the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_solid_set_point")]
        public static extern int SolidSetPoint(nint solid, int index, ref ImGearVectorPoint3D point);
// vector_polyline
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_polyline_get_vertexcont")]
        public static extern int PolylineGetVertexCont(nint polyline, ref nint container);
        /// <summary>
        /// The polylineex variant has its own entry point for its vertex container, separate from
        /// PolylineGetVertexCont.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_polylineex_get_vertexcont")]
        public static extern int PolylineExGetVertexCont(nint polyline, ref nint container);
        /// <summary>
        /// The contour count bounds the index passed to PolylineExSetContour.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_polylineex_get_contourcount")]
        public static extern int PolylineExGetContourCount(nint polyline, ref int count);
        /// <summary>
        /// Takes only an index. Which contour becomes current is decided on the native side.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_polylineex_set_contour")]
        public static extern int PolylineExSetContour(nint polyline, int index);
// vector_ellipse
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ellipse_get_radiusx")]
        public static extern int EllipseGetRadiusX(nint ellipse, ref float value);
        /// <summary>
        /// The X radius is a float passed by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ellipse_set_radiusx")]
        public static extern int EllipseSetRadiusX(nint ellipse, float value);
        /// <summary>
        /// Reads the Y radius through a pointer to the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ellipse_get_radiusy")]
        public static extern int EllipseGetRadiusY(nint ellipse, ref float value);
        /// <summary>
        /// The Y radius is a float passed by value, like the X radius.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ellipse_set_radiusy")]
        public static extern int EllipseSetRadiusY(nint ellipse, float value);
// vector_arc
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_radiusx")]
        public static extern int ArcGetRadiusX(nint arc, ref float value);
        /// <summary>
        /// Arc radii follow the same float-by-value pattern as the ellipse setters.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_radiusx")]
        public static extern int ArcSetRadiusX(nint arc, float value);
        /// <summary>
        /// Reads the arc's Y radius into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_radiusy")]
        public static extern int ArcGetRadiusY(nint arc, ref float value);
        /// <summary>
        /// Sets the arc's Y radius by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_radiusy")]
        public static extern int ArcSetRadiusY(nint arc, float value);
        /// <summary>
        /// The start angle is read through a pointer. Its unit is not stated by this declaration.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_startangle")]
        public static extern int ArcGetStartAngle(nint arc, ref float value);
        /// <summary>
        /// Sets the start angle by value. EndAngle has a matching pair below.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_startangle")]
        public static extern int ArcSetStartAngle(nint arc, float value);
        /// <summary>
        /// Reads the end angle into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_endangle")]
        public static extern int ArcGetEndAngle(nint arc, ref float value);
        /// <summary>
        /// Sets the end angle by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_endangle")]
        public static extern int ArcSetEndAngle(nint arc, float value);
        /// <summary>
        /// Clockwise comes back as an int flag rather than a bool.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_clockwise")]
        public static extern int ArcGetClockwise(nint arc, ref int value);
        /// <summary>
        /// Takes the clockwise flag as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_clockwise")]
        public static extern int ArcSetClockwise(nint arc, int value);
        /// <summary>
        /// The close type is an enum marshaled as its underlying integer and written through a
        /// pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_get_closetype")]
        public static extern int ArcGetCloseType(nint arc, ref ImGearVectArcCloseType value);
        /// <summary>
        /// Sets the close type by passing the enum value directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_arc_set_closetype")]
        public static extern int ArcSetCloseType(nint arc, ImGearVectArcCloseType value);

        // Text
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_text")]
        public static extern int TextObjGetText(nint textObj, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// Text goes out as bytes the caller has already encoded, for example with
        /// System.Text.Encoding, and no length is passed with them. This differs from the LPStr
        /// setters, where the runtime does the conversion.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_text")]
        public static extern int TextObjSetText(nint textObj, [MarshalAs(UnmanagedType.LPArray)] byte[] text);
        /// <summary>
        /// Writes out the font handle the text object uses.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_font")]
        public static extern int TextObjGetFont(nint textObj, ref nint font);
        /// <summary>
        /// Assigns a font by handle. The handle comes from DrwngCreateFont, DrwngDetectFont or
        /// DrwngGetFont.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_font")]
        public static extern int TextObjSetFont(nint textObj, nint font);
        /// <summary>
        /// Reads the font width into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_fontwidth")]
        public static extern int TextObjGetFontWidth(nint textObj, ref float value);
        /// <summary>
        /// Font width and height are set separately, each as a float passed by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_fontwidth")]
        public static extern int TextObjSetFontWidth(nint textObj, float value);
        /// <summary>
        /// Reads the font height into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_fontheight")]
        public static extern int TextObjGetFontHeight(nint textObj, ref float value);
        /// <summary>
        /// Sets the font height by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_fontheight")]
        public static extern int TextObjSetFontHeight(nint textObj, float value);
        /// <summary>
        /// Reads the charbase value into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_charbase")]
        public static extern int TextObjGetCharBase(nint textObj, ref float value);
        /// <summary>
        /// Sets the charbase value by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_charbase")]
        public static extern int TextObjSetCharBase(nint textObj, float value);
        /// <summary>
        /// Reads the charup value into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_charup")]
        public static extern int TextObjGetCharUp(nint textObj, ref float value);
        /// <summary>
        /// Sets the charup value by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_charup")]
        public static extern int TextObjSetCharUp(nint textObj, float value);
        /// <summary>
        /// Reads the character spacing into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_charspacing")]
        public static extern int TextObjGetCharSpacing(nint textObj, ref float value);
        /// <summary>
        /// Sets the character spacing by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_charspacing")]
        public static extern int TextObjSetCharSpacing(nint textObj, float value);
        /// <summary>
        /// Reads the color into the caller's struct through a pointer. The setter below takes the
        /// struct by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_color")]
        public static extern int TextObjGetColor(nint textObj, ref ImGearVectorColorEx color);
        /// <summary>
        /// Takes the color by value, unlike the entity and layer color setters, which take theirs
        /// by ref.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_color")]
        public static extern int TextObjSetColor(nint textObj, ImGearVectorColorEx color);
        /// <summary>
        /// Both arguments are text-object handles. Settings flow from source into textObj.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_copysettings_from")]
        public static extern int TextObjCopySettingsFrom(nint textObj, nint source);
        /// <summary>
        /// Measures the given encoded bytes rather than the object's stored text. The width is
        /// written into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_textwidth")]
        public static extern int TextObjGetTextWidth(nint textObj, [MarshalAs(UnmanagedType.LPArray)] byte[] text, ref float width);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_get_flags")]
        public static extern int TextObjGetFlags(nint textObj, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_textobj_set_flags")]
        public static extern int TextObjSetFlags(nint textObj, int flags);
        /// <summary>
        /// Looks a text object up by position inside a text entity. TextGetTextObjCount gives the
        /// range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_textobj")]
        public static extern int TextGetTextObj(nint text, int index, ref nint textObj);
        /// <summary>
        /// Takes an index as well as returning the new handle, so the creation call decides the
        /// position of the new text object.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_create_textobj")]
        public static extern int TextCreateTextObj(nint text, int index, ref nint textObj);
        /// <summary>
        /// Deletes by position, so a caller holding only a handle must find its index another way.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_delete_textobj")]
        public static extern int TextDeleteTextObj(nint text, int index);
        /// <summary>
        /// The count bounds the index used by the other text-object calls.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_textobjcount")]
        public static extern int TextGetTextObjCount(nint text, ref int count);
        /// <summary>
        /// Alignment comes back as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_alignment")]
        public static extern int TextGetAlignment(nint text, ref int alignment);
        /// <summary>
        /// Alignment is set as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_set_alignment")]
        public static extern int TextSetAlignment(nint text, int alignment);
        /// <summary>
        /// Returns a pointer into native memory. TextGetAlignPoint copies the point into a managed
        /// struct instead.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_alignpointptr")]
        public static extern int TextGetAlignPointPtr(nint text, ref nint point);
        /// <summary>
        /// Returns a pointer into native memory, like TextGetAlignPointPtr. TextGetRestrictPoint is
        /// the copying form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_restrictpointptr")]
        public static extern int TextGetRestrictPointPtr(nint text, ref nint point);
        /// <summary>
        /// Reads the baseline into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_baseline")]
        public static extern int TextGetBaseline(nint text, ref float value);
        /// <summary>
        /// Sets the baseline by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_set_baseline")]
        public static extern int TextSetBaseline(nint text, float value);
        /// <summary>
        /// Copies settings from one text entity to another. Both arguments are handles.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_copysettings_from")]
        public static extern int TextCopySettingsFrom(nint text, nint source);
        //vector_easysurface
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_init")]
        public static extern int EasySurfaceInit(nint surface, int m, int n);
        /// <summary>
        /// m and n are set together by EasySurfaceInit and read back separately here and in
        /// EasySurfaceGetN.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_m")]
        public static extern int EasySurfaceGetM(nint surface, ref int m);
        /// <summary>
        /// Reads the n dimension set by EasySurfaceInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_n")]
        public static extern int EasySurfaceGetN(nint surface, ref int n);
        /// <summary>
        /// Returns a pointer into native memory for the point at grid position m, n.
        /// EasySurfaceGetPoint copies the point instead.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_pointptr")]
        public static extern int EasySurfaceGetPointPtr(nint surface, int m, int n, ref nint point);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_flags")]
        public static extern int EasySurfaceGetFlags(nint surface, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_set_flags")]
        public static extern int EasySurfaceSetFlags(nint surface, int flags);
        /// <summary>
        /// Returns a mesh handle that the MeshObj functions read from.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_meshobj")]
        public static extern int EasySurfaceGetMeshObj(nint surface, ref nint mesh);
        //vector_beziercurve
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_get_pointcount")]
        public static extern int BezierCurveGetPointCount(nint curve, ref int count);
        /// <summary>
        /// The point goes in by pointer to the caller's struct. Each call adds one point.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_add_point")]
        public static extern int BezierCurveAddPoint(nint curve, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Removes a control point by position. BezierCurveGetPointCount gives the range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_remove_point")]
        public static extern int BezierCurveRemovePoint(nint curve, int index);
        /// <summary>
        /// Reads the point at the given index into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_get_point")]
        public static extern int BezierCurveGetPoint(nint curve, int index, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Overwrites an existing point, whereas BezierCurveAddPoint appends one.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_set_point")]
        public static extern int BezierCurveSetPoint(nint curve, int index, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the step count as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_get_stepcount")]
        public static extern int BezierCurveGetStepCount(nint curve, ref int count);
        /// <summary>
        /// Sets the step count as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_set_stepcount")]
        public static extern int BezierCurveSetStepCount(nint curve, int count);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_get_flags")]
        public static extern int BezierCurveGetFlags(nint curve, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_set_flags")]
        public static extern int BezierCurveSetFlags(nint curve, int flags);
        /// <summary>
        /// Reads the degree as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_get_degree")]
        public static extern int BezierCurveGetDegree(nint curve, ref int degree);
        /// <summary>
        /// Sets the degree as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziercurve_set_degree")]
        public static extern int BezierCurveSetDegree(nint curve, int degree);
        //vector_NURBScurve
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_get_vertexcont")]
        public static extern int NurbsCurveGetVertexCont(nint curve, ref nint container);
        /// <summary>
        /// Returns a second container handle, separate from the vertex container returned just
        /// above.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_get_knotcont")]
        public static extern int NurbsCurveGetKnotCont(nint curve, ref nint container);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_get_flags")]
        public static extern int NurbsCurveGetFlags(nint curve, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_set_flags")]
        public static extern int NurbsCurveSetFlags(nint curve, int flags);
        /// <summary>
        /// Reads the order as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_get_order")]
        public static extern int NurbsCurveGetOrder(nint curve, ref int order);
        /// <summary>
        /// Sets the order as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_set_order")]
        public static extern int NurbsCurveSetOrder(nint curve, int order);
        /// <summary>
        /// Reads the step count as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_get_stepcount")]
        public static extern int NurbsCurveGetStepCount(nint curve, ref int count);
        /// <summary>
        /// Sets the step count as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBScurve_set_stepcount")]
        public static extern int NurbsCurveSetStepCount(nint curve, int count);
        //vector_beziersurface
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_init")]
        public static extern int BezierSurfaceInit(nint surface, int m, int n, int mDegree, int nDegree);
        /// <summary>
        /// Reads the m dimension that BezierSurfaceInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_m")]
        public static extern int BezierSurfaceGetM(nint surface, ref int m);
        /// <summary>
        /// Reads the n dimension that BezierSurfaceInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_n")]
        public static extern int BezierSurfaceGetN(nint surface, ref int n);
        /// <summary>
        /// Grid position is given as m and n. The point is written into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_point")]
        public static extern int BezierSurfaceGetPoint(nint surface, int m, int n, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Writes the point at grid position m, n from the caller's struct, passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_point")]
        public static extern int BezierSurfaceSetPoint(nint surface, int m, int n, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the degree along m, one of the two degrees BezierSurfaceInit takes.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_mdegree")]
        public static extern int BezierSurfaceGetMDegree(nint surface, ref int value);
        /// <summary>
        /// Changes the degree along m after initialisation.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_mdegree")]
        public static extern int BezierSurfaceSetMDegree(nint surface, int value);
        /// <summary>
        /// Reads the degree along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_ndegree")]
        public static extern int BezierSurfaceGetNDegree(nint surface, ref int value);
        /// <summary>
        /// Changes the degree along n after initialisation.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_ndegree")]
        public static extern int BezierSurfaceSetNDegree(nint surface, int value);
        /// <summary>
        /// Reads the step count along m.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_mstepcount")]
        public static extern int BezierSurfaceGetMStepCount(nint surface, ref int value);
        /// <summary>
        /// Sets the step count along m.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_mstepcount")]
        public static extern int BezierSurfaceSetMStepCount(nint surface, int value);
        /// <summary>
        /// Reads the step count along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_nstepcount")]
        public static extern int BezierSurfaceGetNStepCount(nint surface, ref int value);
        /// <summary>
        /// Sets the step count along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_nstepcount")]
        public static extern int BezierSurfaceSetNStepCount(nint surface, int value);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_flags")]
        public static extern int BezierSurfaceGetFlags(nint surface, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_set_flags")]
        public static extern int BezierSurfaceSetFlags(nint surface, int flags);
        /// <summary>
        /// Returns a mesh handle readable through the MeshObj functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_beziersurface_get_meshobj")]
        public static extern int BezierSurfaceGetMeshObj(nint surface, ref nint mesh);
        //vector_NURBSsurface
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_init")]
        public static extern int NurbsSurfaceInit(nint surface, int m, int n, int mOrder, int nOrder);
        /// <summary>
        /// Reads the m dimension that NurbsSurfaceInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_m")]
        public static extern int NurbsSurfaceGetM(nint surface, ref int m);
        /// <summary>
        /// Reads the n dimension that NurbsSurfaceInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_n")]
        public static extern int NurbsSurfaceGetN(nint surface, ref int n);
        /// <summary>
        /// Uses ImGearVectorPoint3DEx, not the ImGearVectorPoint3D used by the Bezier surface, so
        /// the two point getters are not interchangeable.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_point")]
        public static extern int NurbsSurfaceGetPoint(nint surface, int m, int n, ref ImGearVectorPoint3DEx point);
        /// <summary>
        /// Writes the Ex point at grid position m, n from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_set_point")]
        public static extern int NurbsSurfaceSetPoint(nint surface, int m, int n, ref ImGearVectorPoint3DEx point);
        /// <summary>
        /// Returns the container handle for the m direction. NurbsSurfaceGetNKnotCont returns the
        /// one for n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_mknotcont")]
        public static extern int NurbsSurfaceGetMKnotCont(nint surface, ref nint container);
        /// <summary>
        /// Returns the container handle for the n direction.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_nknotcont")]
        public static extern int NurbsSurfaceGetNKnotCont(nint surface, ref nint container);
        /// <summary>
        /// Reads the order along m. Only getters are declared for the orders, so orders change
        /// through NurbsSurfaceInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_morder")]
        public static extern int NurbsSurfaceGetMOrder(nint surface, ref int value);
        /// <summary>
        /// Reads the order along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_norder")]
        public static extern int NurbsSurfaceGetNOrder(nint surface, ref int value);
        /// <summary>
        /// Reads the step count along m.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_mstepcount")]
        public static extern int NurbsSurfaceGetMStepCount(nint surface, ref int value);
        /// <summary>
        /// Sets the step count along m.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_set_mstepcount")]
        public static extern int NurbsSurfaceSetMStepCount(nint surface, int value);
        /// <summary>
        /// Reads the step count along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_nstepcount")]
        public static extern int NurbsSurfaceGetNStepCount(nint surface, ref int value);
        /// <summary>
        /// Sets the step count along n.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_set_nstepcount")]
        public static extern int NurbsSurfaceSetNStepCount(nint surface, int value);
        /// <summary>
        /// Flags come back as one int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_flags")]
        public static extern int NurbsSurfaceGetFlags(nint surface, ref int flags);
        /// <summary>
        /// Replaces the flags with the given int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_set_flags")]
        public static extern int NurbsSurfaceSetFlags(nint surface, int flags);
        /// <summary>
        /// Returns a mesh handle readable through the MeshObj functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_NURBSsurface_get_meshobj")]
        public static extern int NurbsSurfaceGetMeshObj(nint surface, ref nint mesh);
        //vector_figure
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_figure_get_entitycont")]
        public static extern int FigureGetEntityCont(nint figure, ref nint container);
        /// <summary>
        /// The region count bounds the value passed to FigureSetRegion.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_figure_get_regioncount")]
        public static extern int FigureGetRegionCount(nint figure, ref int count);
        /// <summary>
        /// Takes a region number. The figure keeps whichever region was set last.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_figure_set_region")]
        public static extern int FigureSetRegion(nint figure, int region);
        /// <summary>
        /// The fill mode enum is written through a pointer to the caller's variable.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_figure_get_fillmode")]
        public static extern int FigureGetFillMode(nint figure, ref ImGearVectFillMode mode);
        /// <summary>
        /// Sets the fill mode by passing the enum value directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_figure_set_fillmode")]
        public static extern int FigureSetFillMode(nint figure, ImGearVectFillMode mode);
// vector_raster
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_init")]
        public static extern int RasterInit(nint raster, int width, int height);
        /// <summary>
        /// The file name is copied into a caller-owned buffer of capacity size, which must not
        /// exceed buffer.Length.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_filename")]
        public static extern int RasterGetFilename(nint raster, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// Takes the name as pre-encoded bytes with no length, like TextObjSetText, rather than as
        /// a marshaled string.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_filename")]
        public static extern int RasterSetFilename(nint raster, [MarshalAs(UnmanagedType.LPArray)] byte[] fileName);
        /// <summary>
        /// Reads the file format as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_fileformat")]
        public static extern int RasterGetFileFormat(nint raster, ref int format);
        /// <summary>
        /// Sets the file format as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_fileformat")]
        public static extern int RasterSetFileFormat(nint raster, int format);
        /// <summary>
        /// Reads the width that RasterInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_width")]
        public static extern int RasterGetWidth(nint raster, ref int width);
        /// <summary>
        /// Reads the height that RasterInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_height")]
        public static extern int RasterGetHeight(nint raster, ref int height);
        /// <summary>
        /// Reads the left-top corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_lefttop")]
        public static extern int RasterGetLeftTop(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_lefttop_value")]
        public static extern int RasterSetLeftTopValue(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the right-top corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_righttop")]
        public static extern int RasterGetRightTop(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_righttop_value")]
        public static extern int RasterSetRightTopValue(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the right-bottom corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_rightbottom")]
        public static extern int RasterGetRightBottom(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_rightbottom_value")]
        public static extern int RasterSetRightBottomValue(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the left-bottom corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_leftbottom")]
        public static extern int RasterGetLeftBottom(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_leftbottom_value")]
        public static extern int RasterSetLeftBottomValue(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Returns a handle to the raster's data, not the pixels themselves.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_data")]
        public static extern int RasterGetData(nint raster, ref nint data);
// vector_viewport
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_vpminptr")]
        public static extern int ViewportGetVpMinPtr(nint viewport, ref nint point);
        /// <summary>
        /// Returns a pointer into native memory. ViewportGetVpMax is the copying form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_vpmaxptr")]
        public static extern int ViewportGetVpMaxPtr(nint viewport, ref nint point);
        /// <summary>
        /// Returns a native pointer. ViewportGetViewMin is the copying form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_viewminptr")]
        public static extern int ViewportGetViewMinPtr(nint viewport, ref nint point);
        /// <summary>
        /// Returns a native pointer. ViewportGetViewMax is the copying form.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_viewmaxptr")]
        public static extern int ViewportGetViewMaxPtr(nint viewport, ref nint point);
        /// <summary>
        /// Returns a rotation handle usable with the Rotation functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_rotation")]
        public static extern int ViewportGetRotation(nint viewport, ref nint rotation);
        /// <summary>
        /// Writes out the viewport's content handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_content")]
        public static extern int ViewportGetContent(nint viewport, ref nint content);
        /// <summary>
        /// Sets the content by handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_content")]
        public static extern int ViewportSetContent(nint viewport, nint content);
        /// <summary>
        /// Returns a layer-container handle usable with the LayerCont functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_layercont")]
        public static extern int ViewportGetLayerCont(nint viewport, ref nint container);
        /// <summary>
        /// Writes out the boundary handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_boundary")]
        public static extern int ViewportGetBoundary(nint viewport, ref nint boundary);
        /// <summary>
        /// Replaces the boundary with another handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_boundary")]
        public static extern int ViewportSetBoundary(nint viewport, nint boundary);
// vector_shell
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_init")]
        public static extern int ShellInit(nint shell, int pointCount, [MarshalAs(UnmanagedType.LPArray)] int[] faceIndices, int faceIndexCount);
        /// <summary>
        /// Reads the point count that ShellInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_pointcount")]
        public static extern int ShellGetPointCount(nint shell, ref int count);
        /// <summary>
        /// Reads the face-index count that ShellInit set.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_faceindexcount")]
        public static extern int ShellGetFaceIndexCount(nint shell, ref int count);
        /// <summary>
        /// Reads the point at the given index into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_point")]
        public static extern int ShellGetPoint(nint shell, int index, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Overwrites the point at the given index from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_set_point")]
        public static extern int ShellSetPoint(nint shell, int index, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads one entry of the face-index array given to ShellInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_faceindex")]
        public static extern int ShellGetFaceIndex(nint shell, int index, ref int value);
        /// <summary>
        /// Reads a per-face visibility flag as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_facevisible")]
        public static extern int ShellGetFaceVisible(nint shell, int index, ref int visible);
        /// <summary>
        /// Sets a face's visibility as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_set_facevisible")]
        public static extern int ShellSetFaceVisible(nint shell, int index, int visible);
        /// <summary>
        /// Reads a per-edge visibility flag as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_get_edgevisible")]
        public static extern int ShellGetEdgeVisible(nint shell, int index, ref int visible);
        /// <summary>
        /// Sets an edge's visibility as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_shell_set_edgevisible")]
        public static extern int ShellSetEdgeVisible(nint shell, int index, int visible);
// vector_geom
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_init")]
        public static extern int GeomInit(nint geom, ImGearVectGeometryType type, int pointCount, int useNormals, int useColors, int colorAlign);
        /// <summary>
        /// Reads back the geometry type chosen by GeomInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_type")]
        public static extern int GeomGetType(nint geom, ref ImGearVectGeometryType type);
        /// <summary>
        /// Reads the point count set by GeomInit. It bounds start and count in the array getters
        /// and setters below.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_pointcount")]
        public static extern int GeomGetPointCount(nint geom, ref int count);
        /// <summary>
        /// Reads the colorAlign value set by GeomInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_coloralign")]
        public static extern int GeomGetColorAlign(nint geom, ref int value);
        /// <summary>
        /// Reads the useNormals flag set by GeomInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_usenormals")]
        public static extern int GeomGetUseNormals(nint geom, ref int value);
        /// <summary>
        /// Reads the useColors flag set by GeomInit.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_usecolors")]
        public static extern int GeomGetUseColors(nint geom, ref int value);
        /// <summary>
        /// Reads count points beginning at start into a pinned float array. The array must be large
        /// enough for every float the native side writes for that range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_points")]
        public static extern int GeomGetPoints(nint geom, [MarshalAs(UnmanagedType.LPArray)] float[] values, int start, int count);
        /// <summary>
        /// Writes count points beginning at start from the caller's array, passed as a bare
        /// pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_set_points")]
        public static extern int GeomSetPoints(nint geom, [MarshalAs(UnmanagedType.LPArray)] float[] values, int start, int count);
        /// <summary>
        /// Reads normals using the same start and count convention as GeomGetPoints.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_normals")]
        public static extern int GeomGetNormals(nint geom, [MarshalAs(UnmanagedType.LPArray)] float[] values, int start, int count);
        /// <summary>
        /// Writes normals using the same start and count convention.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_set_normals")]
        public static extern int GeomSetNormals(nint geom, [MarshalAs(UnmanagedType.LPArray)] float[] values, int start, int count);
        /// <summary>
        /// Colors travel as a byte array rather than floats. The array must be preallocated for the
        /// requested range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_get_colors")]
        public static extern int GeomGetColors(nint geom, [MarshalAs(UnmanagedType.LPArray)] byte[] values, int start, int count);
        /// <summary>
        /// Writes colors from a byte array passed as a bare pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_geom_set_colors")]
        public static extern int GeomSetColors(nint geom, [MarshalAs(UnmanagedType.LPArray)] byte[] values, int start, int count);
// vectorview
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_content")]
        public static extern int ViewGetContent(nint view, ref nint content);
        /// <summary>
        /// Sets the view's content by handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_content")]
        public static extern int ViewSetContent(nint view, nint content);
        /// <summary>
        /// Reads the view bounds into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_minmax")]
        public static extern int ViewGetMinMax(nint view, ref ImGearVectorMinMax minMax);
        /// <summary>
        /// The bounds go in by pointer to the caller's struct, even though this is a setter.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_minmax")]
        public static extern int ViewSetMinMax(nint view, ref ImGearVectorMinMax minMax);
        /// <summary>
        /// Reads the focus into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_focus")]
        public static extern int ViewGetFocus(nint view, ref float focus);
        /// <summary>
        /// Sets the focus by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_focus")]
        public static extern int ViewSetFocus(nint view, float focus);
        /// <summary>
        /// The name is copied into a caller-owned buffer of capacity size, which must not exceed
        /// buffer.Length.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_name")]
        public static extern int ViewGetName(nint view, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        /// <summary>
        /// The name goes in as pre-encoded bytes with no length, unlike LayerSetName, which takes a
        /// string.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_name")]
        public static extern int ViewSetName(nint view, [MarshalAs(UnmanagedType.LPArray)] byte[] name);
        /// <summary>
        /// Fills a preallocated, pinned float array with the view matrix.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_matrix")]
        public static extern int ViewGetMatrix(nint view, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// Sets the view matrix from a float array passed as a bare pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_matrix")]
        public static extern int ViewSetMatrix(nint view, [MarshalAs(UnmanagedType.LPArray)] float[] matrix);
        /// <summary>
        /// The background color uses ImGearVectorColor, not the ImGearVectorColorEx used by
        /// entities and text.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_bkcolor")]
        public static extern int ViewGetBkColor(nint view, ref ImGearVectorColor color);
        /// <summary>
        /// Sets the background color by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_bkcolor")]
        public static extern int ViewSetBkColor(nint view, ImGearVectorColor color);
        /// <summary>
        /// Reads the flag as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_displayhiddenlayers")]
        public static extern int ViewGetDisplayHiddenLayers(nint view, ref int value);
        /// <summary>
        /// Sets the flag as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_displayhiddenlayers")]
        public static extern int ViewSetDisplayHiddenLayers(nint view, int value);
        /// <summary>
        /// Offsets the view along three axes. Unlike EntMove, it takes no premultiply flag.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_move")]
        public static extern int ViewMove(nint view, float x, float y, float z);
        /// <summary>
        /// Scales the view per axis, with no premultiply flag.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_scale")]
        public static extern int ViewScale(nint view, float x, float y, float z);
        /// <summary>
        /// Names the axis with ImGearVectDir. ViewRotateEx1 takes the axis as three floats.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_rotate")]
        public static extern int ViewRotate(nint view, float angle, ImGearVectDir direction, int premultiply);
        /// <summary>
        /// Enables or disables lighting with a plain int flag.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_lighting_enable")]
        public static extern int ViewLightingEnable(nint view, int enable);
        /// <summary>
        /// Reads the lighting flag as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_lighting_is_enabled")]
        public static extern int ViewLightingIsEnabled(nint view, ref int enabled);
        /// <summary>
        /// The count written here bounds the index for ViewGetLight.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_max_lights")]
        public static extern int ViewGetMaxLights(nint view, ref int count);
        /// <summary>
        /// Returns a light handle usable with the Light functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_light")]
        public static extern int ViewGetLight(nint view, int index, ref nint light);
        /// <summary>
        /// Sets the ambient color from a float array passed as a bare pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_ambient_color")]
        public static extern int ViewSetAmbientColor(nint view, [MarshalAs(UnmanagedType.LPArray)] float[] color);
        /// <summary>
        /// Fills a preallocated, pinned float array with the ambient color.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_ambient_color")]
        public static extern int ViewGetAmbientColor(nint view, [MarshalAs(UnmanagedType.LPArray)] float[] color);
        /// <summary>
        /// Reads the look point into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_lookpoint")]
        public static extern int ViewGetLookPoint(nint view, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the look point from the caller's struct, passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_lookpoint")]
        public static extern int ViewSetLookPoint(nint view, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Takes only the view handle and returns a status.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_adjust")]
        public static extern int ViewAdjust(nint view);
        /// <summary>
        /// Unlike the ref getters elsewhere in this class, cullFace is out, so the caller's
        /// variable need not be assigned before the call.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_get_cullface")]
        public static extern int ViewGetCullFace(nint view, out ImGearVectCullFace cullFace);
        /// <summary>
        /// Sets the cull face by passing the enum value directly.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_set_cullface")]
        public static extern int ViewSetCullFace(nint view, ImGearVectCullFace cullFace);
        /// <summary>
        /// Converts count points from the float array, writing results into the preallocated int
        /// array. Both arrays are passed as bare pointers, so each must be large enough for count
        /// points.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_to_screen")]
        public static extern int ViewToScreen(nint view, [MarshalAs(UnmanagedType.LPArray)] float[] points, int count, [MarshalAs(UnmanagedType.LPArray)] int[] screenPoints);
// vectordrawing
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_viewcount")]
        public static extern int DrwngGetViewCount(nint drawing, ref int count);
        /// <summary>
        /// Creates a view and writes out its handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_create_view")]
        public static extern int DrwngCreateView(nint drawing, ref nint view);
        /// <summary>
        /// Deletes a view by index, whereas DrwngDeleteEntity takes an entity handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_delete_view")]
        public static extern int DrwngDeleteView(nint drawing, int index);
        /// <summary>
        /// Looks a view up by index. DrwngGetViewCount gives the range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_view")]
        public static extern int DrwngGetView(nint drawing, int index, ref nint view);
        /// <summary>
        /// Maps a view handle back to its index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_viewindex")]
        public static extern int DrwngGetViewIndex(nint drawing, nint view, ref int index);
        /// <summary>
        /// Returns the active view as a handle. DrwngGetActiveViewIndex returns it as an index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_activeview")]
        public static extern int DrwngGetActiveView(nint drawing, ref nint view);
        /// <summary>
        /// Sets the active view by index, not by handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_activeview")]
        public static extern int DrwngSetActiveView(nint drawing, int index);
        /// <summary>
        /// The id goes out as a temporary ANSI copy. The new entity's handle comes back through the
        /// ref parameter.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_create_entity")]
        public static extern int DrwngCreateEntity(nint drawing, ImGearVectEntities type, [MarshalAs(UnmanagedType.LPStr)] string id, ref nint entity);
        /// <summary>
        /// startIndex lets a search begin partway through the entity list instead of from the
        /// start.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_find_entityindex")]
        public static extern int DrwngFindEntityIndex(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string id, int startIndex, ref int index);
        /// <summary>
        /// Looks an entity up by index and writes out its handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_entity")]
        public static extern int DrwngGetEntity(nint drawing, int index, ref nint entity);
        /// <summary>
        /// Deletes by handle, so the handle is no longer meaningful afterwards.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_delete_entity")]
        public static extern int DrwngDeleteEntity(nint drawing, nint entity);
        /// <summary>
        /// The count bounds the index for DrwngGetLineType.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_linetypecount")]
        public static extern int DrwngGetLineTypeCount(nint drawing, ref int count);
        /// <summary>
        /// The count bounds the index for DrwngGetFillType.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_filltypecount")]
        public static extern int DrwngGetFillTypeCount(nint drawing, ref int count);
        /// <summary>
        /// Looks up a line type by the pattern and length pair that the Linetype getters return.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_linetypeindex")]
        public static extern int DrwngGetLineTypeIndex(nint drawing, int pattern, float patternLength, ref int index);
        /// <summary>
        /// Returns a line-type handle by index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_linetype")]
        public static extern int DrwngGetLineType(nint drawing, int index, ref nint lineType);
        /// <summary>
        /// Looks up a fill type by pattern and material, the pair the Filltype getters return.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_filltypeindex")]
        public static extern int DrwngGetFillTypeIndex(nint drawing, ImGearVectFillPattern pattern, int material, ref int index);
        /// <summary>
        /// Returns a fill-type handle by index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_filltype")]
        public static extern int DrwngGetFillType(nint drawing, int index, ref nint fillType);
        /// <summary>
        /// Looks a hatch fill type up by name, passed as a temporary ANSI copy.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_hatchfilltypeindex")]
        public static extern int DrwngGetHatchFillTypeIndex(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string name, ref int index);
        /// <summary>
        /// Looks a gradient fill type up by name, written into an index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_gradientfilltype")]
        public static extern int DrwngGetGradientFillType(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string name, ref int index);
        /// <summary>
        /// Creates a gradient fill type of the given type and name and returns its index rather
        /// than a handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_create_gradientfilltype")]
        public static extern int DrwngCreateGradientFillType(nint drawing, ImGearVectGradientType type, [MarshalAs(UnmanagedType.LPStr)] string name, ref int index);
        /// <summary>
        /// Creates a layer from an ANSI-marshaled name and writes out its handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_create_layer")]
        public static extern int DrwngCreateLayer(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string name, ref nint layer);
        /// <summary>
        /// Looks a layer up by index. DrwngGetLayerCount gives the range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_layer")]
        public static extern int DrwngGetLayer(nint drawing, int index, ref nint layer);
        /// <summary>
        /// Takes the name as a managed string, unlike LayerContFindLayer, which needs a
        /// caller-allocated unmanaged pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_find_layer")]
        public static extern int DrwngFindLayer(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string name, ref nint layer);
        /// <summary>
        /// The count bounds the index for DrwngGetLayer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_layercount")]
        public static extern int DrwngGetLayerCount(nint drawing, ref int count);
        /// <summary>
        /// Takes the same typeface, weight, italic and isVector values the Font getters return, and
        /// writes out a new font handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_create_font")]
        public static extern int DrwngCreateFont(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string typeface, int weight, int italic, int isVector, ref nint font);
        /// <summary>
        /// Has the same parameter list as DrwngCreateFont but binds a separate native entry point.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_detect_font")]
        public static extern int DrwngDetectFont(nint drawing, [MarshalAs(UnmanagedType.LPStr)] string typeface, int weight, int italic, int isVector, ref nint font);
        /// <summary>
        /// Looks a font up by index. DrwngGetFontCount gives the range.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_font")]
        public static extern int DrwngGetFont(nint drawing, int index, ref nint font);
        /// <summary>
        /// The count bounds the index for DrwngGetFont.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_fontcount")]
        public static extern int DrwngGetFontCount(nint drawing, ref int count);
        /// <summary>
        /// The graphics struct is written through a pointer to the caller's variable.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_graphics")]
        public static extern int DrwngGetGraphics(nint drawing, ref ImGearVectGraphics graphics);
        /// <summary>
        /// Sets the graphics by passing the struct by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_graphics")]
        public static extern int DrwngSetGraphics(nint drawing, ImGearVectGraphics graphics);
        /// <summary>
        /// Also takes a view handle, so the result can differ from DrwngGetGraphics depending on
        /// the view.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_actual_graphics")]
        public static extern int DrwngGetActualGraphics(nint drawing, nint view, ref ImGearVectGraphics graphics);
        /// <summary>
        /// Writes out the drawing's content handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_content")]
        public static extern int DrwngGetContent(nint drawing, ref nint content);
        /// <summary>
        /// Takes integer x and y coordinates. DrwngGetSelection reads the outcome.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_find_selection")]
        public static extern int DrwngFindSelection(nint drawing, int x, int y);
        /// <summary>
        /// Returns the selection as a handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_selection")]
        public static extern int DrwngGetSelection(nint drawing, ref nint selection);
        /// <summary>
        /// The selection color uses ImGearVectorColor.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_selection_color")]
        public static extern int DrwngGetSelectionColor(nint drawing, ref ImGearVectorColor color);
        /// <summary>
        /// Sets the selection color by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_selection_color")]
        public static extern int DrwngSetSelectionColor(nint drawing, ImGearVectorColor color);
        /// <summary>
        /// Reads the selection thickness into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_selection_thickness")]
        public static extern int DrwngGetSelectionThickness(nint drawing, ref float thickness);
        /// <summary>
        /// Sets the selection thickness by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_selection_thickness")]
        public static extern int DrwngSetSelectionThickness(nint drawing, float thickness);
        /// <summary>
        /// The buffer is an nint, not a byte array, so the caller allocates unmanaged memory of at
        /// least size bytes, reads the name from it and frees it.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_entityname")]
        public static extern int DrwngGetEntityName(nint drawing, ImGearVectEntities type, nint buffer, int size);
        /// <summary>
        /// Reads the transparency as an int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_transparency")]
        public static extern int DrwngGetTransparency(nint drawing, ref int transparency);
        /// <summary>
        /// Sets the transparency as a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_transparency")]
        public static extern int DrwngSetTransparency(nint drawing, int transparency);
// vectordraw
        [DllImport(LibraryName, EntryPoint = "GPb_vect_data_draw")]
        public static extern int GpbVectDataDraw(nint data, nint deviceContext, nint palette, int backgroundColor, ref IntRect destinationRect, ref IntRect sourceRect, int attribFlags, int flags, byte imageQuality, byte imageAntialias, byte textAntialias);
        /// <summary>
        /// Renders into a caller-allocated byte array instead of a device context. The array is
        /// pinned and passed without a length, so it must be large enough for width by height in
        /// the native pixel layout. Both rectangles go by ref, and the last three bytes are
        /// marshaled as single bytes.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPb_vect_data_draw_to_buffer")]
        public static extern int GpbVectDataDrawToBuffer(nint data, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int width, int height, ref IntRect destinationRect, ref IntRect sourceRect, int backgroundColor, int flags, byte imageQuality, byte imageAntialias, byte textAntialias);
        /// <summary>
        /// Fills the caller's ReadState through a pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "OS_vect_data_to_dib_ex")]
        public static extern int OsVectDataToDibEx(nint data, ref ReadState header);
        /// <summary>
        /// Returns an nint directly instead of a status, so there is no status to check.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPb_vect_palette_get")]
        public static extern nint GpbVectPaletteGet(nint data);
        /// <summary>
        /// The only internal member among the externs. The string is marshaled as a temporary ANSI
        /// copy.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPb_vect_set_license_info")]
        internal static extern int GpbVectSetLicenseInfo([MarshalAs(UnmanagedType.LPStr)] string licenseInfo);
        /// <summary>
        /// Angle and centers are doubles here, unlike the float used elsewhere. centerX and centerY
        /// are ref, so each goes in and may come back changed.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPr_vect_data_rotate")]
        public static extern int GprVectDataRotate(nint data, double angle, int rotationType, ref double centerX, ref double centerY);
        /// <summary>
        /// Crops using integer x and y plus an IntBox passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPr_vect_data_crop")]
        public static extern int GprVectDataCrop(nint data, int x, int y, ref IntBox rect);
        /// <summary>
        /// Every argument after the handle is a plain int.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPr_vect_data_resize")]
        public static extern int GprVectDataResize(nint data, int newWidth, int newHeight, int xFlip, int yFlip, int newAxis, int angle, int resizeType);
        /// <summary>
        /// Takes only the data handle and returns a status.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GPb_vect_data_init")]
        public static extern int GpbVectDataInit(nint data);
// entity attributes
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_drawcolor")]
        public static extern int EntSetDrawColor(nint entity, ref ImGearVectorColorEx color);
        /// <summary>
        /// The color goes by ref. Gradient stops and text objects take their colors by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_fillcolor")]
        public static extern int EntSetFillColor(nint entity, ref ImGearVectorColorEx color);
        /// <summary>
        /// Sets the entity's line type by index, as returned by DrwngGetLineTypeIndex.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_linetypeindex")]
        public static extern int EntSetLineTypeIndex(nint entity, int index);
        /// <summary>
        /// Sets the fill type by index, as returned by DrwngGetFillTypeIndex or
        /// DrwngCreateGradientFillType.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_filltypeindex")]
        public static extern int EntSetFillTypeIndex(nint entity, int index);
        /// <summary>
        /// Sets the line thickness by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_set_linethickness")]
        public static extern int EntSetLineThickness(nint entity, float value);
        /// <summary>
        /// Reads the draw color into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_drawcolor")]
        public static extern int EntGetDrawColor(nint entity, ref ImGearVectorColorEx color);
        /// <summary>
        /// Reads the fill color into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_fillcolor")]
        public static extern int EntGetFillColor(nint entity, ref ImGearVectorColorEx color);
        /// <summary>
        /// Reads the line-type index, which can be passed to DrwngGetLineType for a handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_linetypeindex")]
        public static extern int EntGetLineTypeIndex(nint entity, ref int index);
        /// <summary>
        /// Reads the fill-type index, which can be passed to DrwngGetFillType for a handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_filltypeindex")]
        public static extern int EntGetFillTypeIndex(nint entity, ref int index);
        /// <summary>
        /// Reads the line thickness into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_ent_get_linethickness")]
        public static extern int EntGetLineThickness(nint entity, ref float value);
// layer attributes
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_drawcolor")]
        public static extern int LayerSetDrawColor(nint layer, ref ImGearVectorColorEx color);
        /// <summary>
        /// Takes the same ref color form as the entity setters.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_fillcolor")]
        public static extern int LayerSetFillColor(nint layer, ref ImGearVectorColorEx color);
        /// <summary>
        /// Sets the line type by index, like EntSetLineTypeIndex.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_linetypeindex")]
        public static extern int LayerSetLineTypeIndex(nint layer, int index);
        /// <summary>
        /// Sets the fill type by index, like EntSetFillTypeIndex.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_filltypeindex")]
        public static extern int LayerSetFillTypeIndex(nint layer, int index);
        /// <summary>
        /// Sets the line thickness by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_linethickness")]
        public static extern int LayerSetLineThickness(nint layer, float value);
        /// <summary>
        /// The offset goes in by pointer to the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_offset")]
        public static extern int LayerSetOffset(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Scale is given as a 3D point, one factor per axis, passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_scale")]
        public static extern int LayerSetScale(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Sets the position from a caller struct passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_set_position")]
        public static extern int LayerSetPosition(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Reads the draw color into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_drawcolor")]
        public static extern int LayerGetDrawColor(nint layer, ref ImGearVectorColorEx color);
        /// <summary>
        /// Reads the fill color into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_fillcolor")]
        public static extern int LayerGetFillColor(nint layer, ref ImGearVectorColorEx color);
        /// <summary>
        /// Reads the line-type index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_linetypeindex")]
        public static extern int LayerGetLineTypeIndex(nint layer, ref int index);
        /// <summary>
        /// Reads the fill-type index.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_filltypeindex")]
        public static extern int LayerGetFillTypeIndex(nint layer, ref int index);
        /// <summary>
        /// Reads the line thickness into the caller's float.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_linethickness")]
        public static extern int LayerGetLineThickness(nint layer, ref float value);
        /// <summary>
        /// Reads the offset into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_offset")]
        public static extern int LayerGetOffset(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Reads the per-axis scale into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_scale")]
        public static extern int LayerGetScale(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Reads the position into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_position")]
        public static extern int LayerGetPosition(nint layer, ref ImGearVectorPoint3D value);
        /// <summary>
        /// Returns a rotation handle usable with the Rotation functions.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_get_rotation")]
        public static extern int LayerGetRotation(nint layer, ref nint rotation);
        /// <summary>
        /// Both arguments are handles, so the destination layer must already exist.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_layer_copy_to")]
        public static extern int LayerCopyTo(nint layer, nint destination);
// vertex values
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_vertex_value")]
        public static extern int VertexContGetVertexValue(nint container, int index, ref ImGearVectorVertex vertex);
        /// <summary>
        /// Copies the vertex at the given index into a managed struct, whereas VertexContGetVertex
        /// returns a handle.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_set_vertex_value")]
        public static extern int VertexContSetVertexValue(nint container, int index, ref ImGearVectorVertex vertex);
        /// <summary>
        /// Writes out the new vertex's index rather than taking a vertex struct as
        /// VertexContCreateVertex does.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_create_vertex_ex1")]
        public static extern int VertexContCreateVertexEx1(nint container, ref int index);
        /// <summary>
        /// The index-based form of VertexContGetHidden.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_get_hidden_ex1")]
        public static extern int VertexContGetHiddenEx1(nint container, int index, ref int hidden);
        /// <summary>
        /// The index-based form of VertexContSetHidden.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_vertexcont_set_hidden_ex1")]
        public static extern int VertexContSetHiddenEx1(nint container, int index, int hidden);
// easyline points
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_get_startpoint")]
        public static extern int EasyLineGetStartPoint(nint line, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the start point from the caller's struct, with no native pointer to hold.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_set_startpoint")]
        public static extern int EasyLineSetStartPoint(nint line, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Copies the end point into the caller's struct instead of returning a native pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_get_endpoint")]
        public static extern int EasyLineGetEndPoint(nint line, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the end point from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easyline_set_endpoint")]
        public static extern int EasyLineSetEndPoint(nint line, ref ImGearVectorPoint3D point);
// viewport points
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_vpmin")]
        public static extern int ViewportGetVpMin(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the viewport minimum from a caller struct passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_vpmin")]
        public static extern int ViewportSetVpMin(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Copies the viewport maximum into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_vpmax")]
        public static extern int ViewportGetVpMax(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the viewport maximum from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_vpmax")]
        public static extern int ViewportSetVpMax(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Copies the view minimum into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_viewmin")]
        public static extern int ViewportGetViewMin(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the view minimum from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_viewmin")]
        public static extern int ViewportSetViewMin(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Copies the view maximum into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_get_viewmax")]
        public static extern int ViewportGetViewMax(nint viewport, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Sets the view maximum from the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_viewport_set_viewmax")]
        public static extern int ViewportSetViewMax(nint viewport, ref ImGearVectorPoint3D point);
// text points
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_alignpoint")]
        public static extern int TextGetAlignPoint(nint text, ref ImGearVectorPoint2D point);
        /// <summary>
        /// Sets the align point from a 2D point, although the viewport and easyline points are 3D.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_set_alignpoint")]
        public static extern int TextSetAlignPoint(nint text, ref ImGearVectorPoint2D point);
        /// <summary>
        /// Copies the restrict point into a caller-owned 2D struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_get_restrictpoint")]
        public static extern int TextGetRestrictPoint(nint text, ref ImGearVectorPoint2D point);
        /// <summary>
        /// Sets the restrict point from a 2D point passed by pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_text_set_restrictpoint")]
        public static extern int TextSetRestrictPoint(nint text, ref ImGearVectorPoint2D point);
// raster values
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_lefttop_value")]
        public static extern int RasterGetLeftTopValue(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_lefttop_value")]
        public static extern int RasterSetLeftTopValueAlt(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// The copying form of RasterGetRightTop, bound to its own entry point.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_righttop_value")]
        public static extern int RasterGetRightTopValue(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_righttop_value")]
        public static extern int RasterSetRightTopValueAlt(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the left-bottom corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_leftbottom_value")]
        public static extern int RasterGetLeftBottomValue(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_leftbottom_value")]
        public static extern int RasterSetLeftBottomValueAlt(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads the right-bottom corner into the caller's struct.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_rightbottom_value")]
        public static extern int RasterGetRightBottomValue(nint raster, ref ImGearVectorPoint3D point);
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_rightbottom_value")]
        public static extern int RasterSetRightBottomValueAlt(nint raster, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Reads into a single ImGearVectorColor passed by ref.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_get_data_value")]
        public static extern int RasterGetDataValue(nint raster, ref ImGearVectorColor color);
        /// <summary>
        /// Takes an array of colors passed as a bare pointer with no count, so it must hold every
        /// color the native side reads.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_raster_set_data_value")]
        public static extern int RasterSetDataValue(nint raster, [MarshalAs(UnmanagedType.LPArray)] ImGearVectorColor[] colors);
// easysurface points
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_get_point")]
        public static extern int EasySurfaceGetPoint(nint surface, int m, int n, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Writes the point at grid position m, n from the caller's struct, without using a native
        /// pointer.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_easysurface_set_point")]
        public static extern int EasySurfaceSetPoint(nint surface, int m, int n, ref ImGearVectorPoint3D point);
        /// <summary>
        /// Takes the axis as three floats plus the premultiply flag, unlike ViewRotate, which names
        /// the axis with an enum.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_view_rotate_ex1")]
        public static extern int ViewRotateEx1(nint view, float angle, float x, float y, float z, int premultiply);
// vectordrawing
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_activeviewindex")]
        public static extern int DrwngGetActiveViewIndex(nint drawing, ref int index);
        /// <summary>
        /// Units and conversion are both written through pointers. The conversion factor is a
        /// double.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_get_units")]
        public static extern int DrwngGetUnits(nint drawing, ref ImGearVectMeasurementUnits units, ref double conversion);
        /// <summary>
        /// Sets units and conversion together, passing both by value.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "i_IG_vect_drwng_set_units")]
        public static extern int DrwngSetUnits(nint drawing, ImGearVectMeasurementUnits units, double conversion);
// vectorsurface
        [DllImport(LibraryName, EntryPoint = "LimitSurfaceDepth_N")]
        public static extern void LimitSurfaceDepth(nint source, nint destination, nint depth, nint width, bool flag, nint identity, nint planar, nint intensityLevels, [MarshalAs(UnmanagedType.LPArray)] float[] values);
//vector_Njni
        [DllImport(LibraryName, EntryPoint = "SetSliceData_N")]
        public static extern void SetSliceDataN(ref NativeText data, nint xFlip, nint amplification, nint offset, nint identity, nint planar, nint intensityLevels, nint depth, double mask);
        /// <summary>
        /// Returns void, so there is no status to check. Each bool is marshaled by default as a
        /// 4-byte Win32 BOOL. The int array and five float arrays go as bare pointers with no
        /// lengths, so each must be allocated to the full size the native side uses. The four
        /// NativeText values are passed by pointer to the caller's structs.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "GenerateTrianglesSlice_N")]
        public static extern void GenerateTrianglesSliceN(nint data, [MarshalAs(UnmanagedType.LPArray)] int[] dimensions, nint arg2, nint arg3, nint arg4, nint arg5, ref NativeText first, ref NativeText second, ref NativeText third, ref NativeText fourth, double threshold, bool flagA, bool flagB, nint arg14, nint arg15, [MarshalAs(UnmanagedType.LPArray)] float[] values1, [MarshalAs(UnmanagedType.LPArray)] float[] values2, [MarshalAs(UnmanagedType.LPArray)] float[] values3, [MarshalAs(UnmanagedType.LPArray)] float[] values4, [MarshalAs(UnmanagedType.LPArray)] float[] values5);
    }
}
