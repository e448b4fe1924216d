/*
 * Wraps caller-supplied C# statements in a generated static class, walks the parsed syntax tree,
 * compiles it in memory and runs it through reflection to return a value. GetExpressionValue
 * builds the source text. ParseExpressionWithSourceValue parses it with Roslyn, stores the root in
 * RootSyntax and walks each method body through ParseStatementSyntax, ParseCsharpStatements and
 * ParseExpressionSyntax. CompileMethod then swaps the identifiers listed in Lookup for their
 * literals, compiles with CodeDOM and stores Results and Program. Separately, EvaluateCondition
 * rewrites a space-separated condition string using the true/false values held in
 * ConditionHandleDictionary.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CSharp;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;

public class ConditionValidator
{
    /// <summary>
    /// Holds the generated ExpressionValidation type from the last successful compile; it stays
    /// null until CompileMethod succeeds and is not cleared by a later failed compile.
    /// </summary>
    private Type _Program;
    [XmlIgnore]
    public Type Program
    {
        get { return _Program; }
        set { _Program = value; }
    }
    /// <summary>
    /// Set on every CompileMethod call, whether or not it succeeds, so callers can read
    /// Results.Errors to see why GetExpressionValue returned null.
    /// </summary>
    private CompilerResults _Results;
    [XmlIgnore]
    public CompilerResults Results
    {
        get { return _Results; }
        set { _Results = value; }
    }
    /// <summary>
    /// Replaced on each parse; CompileMethod reads this root, so a parse must run before any
    /// compile.
    /// </summary>
    private CompilationUnitSyntax _RootSyntax;
    [XmlIgnore]
    public CompilationUnitSyntax RootSyntax
    {
        get { return _RootSyntax; }
        set { _RootSyntax = value; }
    }
    /// <summary>
    /// Each key is swapped for its mapped literal just before compiling. Matching is by node
    /// identity, so keys only take effect if they are nodes taken from the current RootSyntax tree.
    /// </summary>
    private Dictionary<IdentifierNameSyntax, LiteralExpressionSyntax> _Lookup = new Dictionary<IdentifierNameSyntax, LiteralExpressionSyntax>();
    [XmlIgnore]
    public Dictionary<IdentifierNameSyntax, LiteralExpressionSyntax> Lookup
    {
        get { return _Lookup; }
        set { _Lookup = value; }
    }
    /// <summary>
    /// Token-to-flag map for EvaluateCondition; lookups use the default case-sensitive string
    /// comparer, so "Flag" and "flag" are different keys.
    /// </summary>
    private Dictionary<String, Boolean> _ConditionHandleDictionary;

    public Dictionary<String, Boolean> ConditionHandleDictionary
    {
        get { return _ConditionHandleDictionary; }
        set { _ConditionHandleDictionary = value; }
    }

    public ConditionValidator()
    {
        // Created here so EvaluateCondition can be called without setup; Lookup is already
        // initialized at its field.
        this.ConditionHandleDictionary = new Dictionary<string, bool>();
    }

    /// <summary>
    /// expressionText becomes the whole body of a static method returning object, so it must
    /// include its own return statement. For example, "return 1 + 2;" yields a boxed int 3. Null is
    /// returned when compilation fails, when GetValue cannot be found, or when the code itself
    /// returns null.
    /// </summary>
    public Object GetExpressionValue(String expressionText)
    {
        // The namespace and class names here must match the "Ixtalio.ExpressionValidation" lookup
        // in CompileMethod, or Program ends up null.
        String strHeader = @"
            using System;
            using System.Collections.Generic; 
            using System.Text;
            using System.Text.RegularExpressions;

            namespace Ixtalio
            {
                public class ExpressionValidation
                {
                   ";

        // The method name must stay "GetValue", because ParseExpressionWithSourceValue finds it by
        // that name through reflection.
        String strContent = @"public static object GetValue() 
" + @" { 
" + @" " + expressionText + @"
" + @" }";


        // Closes the class and the namespace opened in strHeader.
        String strEnd = @"
 }
 }";
        strContent = String.Format("{0}{1}{2}", strHeader, strContent, strEnd);

        return ParseExpressionWithSourceValue(strContent);

    }

    /// <summary>
    /// Splits on single spaces and replaces each token that is a key with "true" or "false",
    /// keeping all other tokens. With {A: true} the input "A &amp;&amp; B" gives "true &amp;&amp; B
    /// ". A token such as "!A" does not match, because only whole space-separated tokens are looked
    /// up. Repeated spaces produce empty tokens, which are written back, and a trailing space is
    /// always appended. A null condition throws.
    /// </summary>
    public String EvaluateCondition(String condition)
    {
        StringBuilder strBuilder = new StringBuilder("");
        String[] strArray = condition.Split(' ');
        for (int i = 0; i < strArray.Length; i++)
        {
            Boolean boolResult;
            if (ConditionHandleDictionary.ContainsKey(strArray[i]))
            {
                boolResult = ConditionHandleDictionary[strArray[i]];
                // Boolean.ToString gives "True"/"False", so it is lowered to match C# boolean
                // literals.
                strBuilder.Append(boolResult.ToString().ToLower());
                strBuilder.Append(" ");
            }
            else
            {
                strBuilder.Append(strArray[i]);
                strBuilder.Append(" ");
            }
        }
        return strBuilder.ToString();
    }

    /// <summary>
    /// Assumes the first top-level member is a namespace and that its first member is a class. Text
    /// built by GetExpressionValue meets this; other text would fail the casts with
    /// InvalidCastException.
    /// </summary>
    private Object ParseExpressionWithSourceValue(String expressionContent)
    {
        Object objResult;
        var tree = CSharpSyntaxTree.ParseText(expressionContent);
        // Kept in the field so CompileMethod can apply the Lookup replacements to this same tree.
        _RootSyntax = (CompilationUnitSyntax)tree.GetRoot();
        MemberDeclarationSyntax rootSyntax = _RootSyntax.Members[0];
        NamespaceDeclarationSyntax namespaceSyntax = (NamespaceDeclarationSyntax)rootSyntax;
        ClassDeclarationSyntax classSyntax = (ClassDeclarationSyntax)namespaceSyntax.Members[0];

        // Only method declarations are walked; in generated source that is just GetValue.
        foreach (var member in classSyntax.Members)
        {
            MethodDeclarationSyntax methodSyntax = member as MethodDeclarationSyntax;
            if (methodSyntax == null)
            {
                continue;
            }
            ParseStatementSyntax(methodSyntax.Body);
        }

        // A compile with errors or warnings skips execution entirely and falls through to return
        // null.
        if (CompileMethod())
        {
            // Program is null if the type lookup failed, and in that case the null-conditional
            // call makes this method return null.
            MethodInfo method = _Program?.GetMethod("GetValue");

            if (method == null)
            {
                return null;
            }

            // Invoked with a null target and no arguments because GetValue is static and
            // parameterless. An exception thrown by the expression surfaces wrapped in
            // TargetInvocationException.
            objResult = method?.Invoke(null, null);
            if (objResult != null)
            {
                return objResult;
            }
        }

        return null;

    }

    /// <summary>
    /// Handles one statement. A block is passed to ParseCsharpStatements, and if, return and
    /// expression statements are descended into. Continue, break and every other statement kind are
    /// ignored. The walk produces no result; it only visits nodes.
    /// </summary>
    private void ParseStatementSyntax(StatementSyntax statementSyntax)
    {

        if (statementSyntax is BlockSyntax)
        {
            BlockSyntax blockSyntax = statementSyntax as BlockSyntax;
            ParseCsharpStatements(blockSyntax.Statements);
        }
        else if (statementSyntax is ContinueStatementSyntax)
        {
            return;
        }
        else if (statementSyntax is BreakStatementSyntax)
        {
            return;
        }
        else if (statementSyntax is ReturnStatementSyntax)
        {
            ReturnStatementSyntax returnSyntaxStatement = statementSyntax as ReturnStatementSyntax;
            if (returnSyntaxStatement.Expression != null)
            {
                ParseExpressionSyntax(returnSyntaxStatement.Expression);
            }
        }
        else if (statementSyntax is IfStatementSyntax)
        {
            IfStatementSyntax ifStatementSyntax = statementSyntax as IfStatementSyntax;
            ParseExpressionSyntax(ifStatementSyntax.Condition);
            ParseStatementSyntax(ifStatementSyntax.Statement);
            if (ifStatementSyntax.Else != null)
            {
                ElseClauseSyntax elseClauseSyntax = ifStatementSyntax.Else;
                ParseStatementSyntax(elseClauseSyntax.Statement);
            }
        }
        else if (statementSyntax is ExpressionStatementSyntax)
        {
            ExpressionStatementSyntax exprSyntaxStatement = statementSyntax as ExpressionStatementSyntax;
            if (exprSyntaxStatement.Expression != null)
            {
                ParseExpressionSyntax(exprSyntaxStatement.Expression);
            }
        }
        else
        {
        }

    }

    /// <summary>
    /// Walks a statement list and covers more kinds than ParseStatementSyntax: locals, loops,
    /// switch and foreach. Nested blocks are handled by recursing into this same method.
    /// </summary>
    private void ParseCsharpStatements(SyntaxList<StatementSyntax> statements)
    {
        foreach (StatementSyntax stmtSyntax in statements)
        {
            if (stmtSyntax is LocalDeclarationStatementSyntax)
            {
                LocalDeclarationStatementSyntax localDeclSyntax = stmtSyntax as LocalDeclarationStatementSyntax;
                foreach (VariableDeclaratorSyntax varSyntax in localDeclSyntax.Declaration.Variables)
                {
                    SyntaxToken variableId = varSyntax.Identifier;
                    // Declarators without an initializer, such as "int x;", have nothing to visit
                    // and are skipped.
                    if (varSyntax.Initializer != null && varSyntax.Initializer.Value != null)
                    {
                        ParseExpressionSyntax(varSyntax.Initializer.Value);
                    }
                }
            }
            else if (stmtSyntax is ExpressionStatementSyntax)
            {
                ExpressionStatementSyntax exprStatementSyntax = stmtSyntax as ExpressionStatementSyntax;
                ParseExpressionSyntax(exprStatementSyntax.Expression);
            }
            else if (stmtSyntax is IfStatementSyntax)
            {
                IfStatementSyntax ifStatementSyntax = stmtSyntax as IfStatementSyntax;
                ParseExpressionSyntax(ifStatementSyntax.Condition);
                ParseStatementSyntax(ifStatementSyntax.Statement);

                //here for else clause
                if (ifStatementSyntax.Else != null)
                {
                    ElseClauseSyntax elseClauseSyntax = ifStatementSyntax.Else;
                    ParseStatementSyntax(elseClauseSyntax.Statement);
                }
            }
            else if (stmtSyntax is ForStatementSyntax)
            {
                ForStatementSyntax forStatementSyntax = stmtSyntax as ForStatementSyntax;
                // The for-loop's own declaration, such as "int i = 0", is not visited.
                if (forStatementSyntax.Declaration != null)
                {
                }
                if (forStatementSyntax.Condition != null)
                {
                    ParseExpressionSyntax(forStatementSyntax.Condition);
                }
                // Visits each incrementor, for example the i++ in a for header.
                IncrementorsParse(forStatementSyntax.Incrementors);
                if (forStatementSyntax.Statement != null)
                {
                    ParseStatementSyntax(forStatementSyntax.Statement);
                }
            }
            else if (stmtSyntax is ReturnStatementSyntax)
            {
                ReturnStatementSyntax returnSyntaxStatement = stmtSyntax as ReturnStatementSyntax;
                if (returnSyntaxStatement.Expression != null)
                {
                    ParseExpressionSyntax(returnSyntaxStatement.Expression);
                }
            }
            else if (stmtSyntax is WhileStatementSyntax)
            {
                WhileStatementSyntax whileSyntax = stmtSyntax as WhileStatementSyntax;
                ParseExpressionSyntax(whileSyntax.Condition);
                ParseStatementSyntax(whileSyntax.Statement);
            }
            else if (stmtSyntax is DoStatementSyntax)
            {
                DoStatementSyntax doStatementSyntax = stmtSyntax as DoStatementSyntax;
                ParseExpressionSyntax(doStatementSyntax.Condition);
                ParseStatementSyntax(doStatementSyntax.Statement);
            }
            else if (stmtSyntax is SwitchStatementSyntax)
            {
                SwitchStatementSyntax switchStatementSyntax = stmtSyntax as SwitchStatementSyntax;
                ParseExpressionSyntax(switchStatementSyntax.Expression);
                foreach (SwitchSectionSyntax swiSecSyntax in switchStatementSyntax.Sections)
                {
                    // Only each section's statements are visited; case labels are not.
                    ParseCsharpStatements(swiSecSyntax.Statements);
                }
            }
            else if (stmtSyntax is BreakStatementSyntax)
            {
                //break from loop
                continue;
            }
            else if (stmtSyntax is BlockSyntax)
            {
                BlockSyntax blockSyntax = stmtSyntax as BlockSyntax;
                ParseCsharpStatements(blockSyntax.Statements);
            }
            else if (stmtSyntax is EmptyStatementSyntax)
            {
                //empty block
                EmptyStatementSyntax emptyStmtSyntax = stmtSyntax as EmptyStatementSyntax;
            }
            else if (stmtSyntax is ForEachStatementSyntax)
            {
                ForEachStatementSyntax forEachStatementSyntax = stmtSyntax as ForEachStatementSyntax;
                // Only the collection expression is visited; the loop body is not walked.
                ParseExpressionSyntax(forEachStatementSyntax.Expression);
            }
            else
            {

            }
        }
    }

    /// <summary>
    /// Recurses into subexpressions for binary, assignment, member access, parentheses, unary,
    /// cast, element access, initializer and conditional forms. Identifiers, literals, predefined
    /// types, invocations and object creations end the descent, so invocation arguments are never
    /// visited. A null or unlisted expression falls through to the empty else.
    /// </summary>
    private void ParseExpressionSyntax(ExpressionSyntax exprSyntax)
    {
        if (exprSyntax is IdentifierNameSyntax)
        {
            IdentifierNameSyntax idNameSyntax = exprSyntax as IdentifierNameSyntax;
        }
        else if (exprSyntax is LiteralExpressionSyntax)
        {
            LiteralExpressionSyntax literalSyntax = exprSyntax as LiteralExpressionSyntax;
        }
        else if (exprSyntax is BinaryExpressionSyntax)
        {
            BinaryExpressionSyntax binaryExprSyntax = exprSyntax as BinaryExpressionSyntax;
            ParseExpressionSyntax(binaryExprSyntax.Left);
            ParseExpressionSyntax(binaryExprSyntax.Right);
        }
            else if (exprSyntax is AssignmentExpressionSyntax)
            {
                AssignmentExpressionSyntax assnExprSyntax = exprSyntax as AssignmentExpressionSyntax;
                ParseExpressionSyntax(assnExprSyntax.Left);
                ParseExpressionSyntax(assnExprSyntax.Right);
            }
            else if (exprSyntax is InvocationExpressionSyntax)
            {
                InvocationExpressionSyntax invocExprSyntax = exprSyntax as InvocationExpressionSyntax;
            }
            else if (exprSyntax is MemberAccessExpressionSyntax)
            {
                MemberAccessExpressionSyntax mbrAccessExprSyntax = exprSyntax as MemberAccessExpressionSyntax;
                ParseExpressionSyntax(mbrAccessExprSyntax.Expression);
            }
            else if (exprSyntax is ParenthesizedExpressionSyntax)
            {
                ParseExpressionSyntax((exprSyntax as ParenthesizedExpressionSyntax).Expression);
            }
            else if (exprSyntax is PostfixUnaryExpressionSyntax)
            {
                PostfixUnaryExpressionSyntax postFixExprSyntax = exprSyntax as PostfixUnaryExpressionSyntax;
                ParseExpressionSyntax(postFixExprSyntax.Operand);
            }
            else if (exprSyntax is PredefinedTypeSyntax)
            {
                PredefinedTypeSyntax predefinedTypeSyntax = exprSyntax as PredefinedTypeSyntax;
            }
            else if (exprSyntax is PrefixUnaryExpressionSyntax)
            {
                PrefixUnaryExpressionSyntax prefixUnaryExprSyntax = exprSyntax as PrefixUnaryExpressionSyntax;
                ParseExpressionSyntax(prefixUnaryExprSyntax.Operand);
            }
            else if (exprSyntax is ObjectCreationExpressionSyntax)
            {
                ObjectCreationExpressionSyntax objCreationExprSyntax = exprSyntax as ObjectCreationExpressionSyntax;
            }
            else if (exprSyntax is InitializerExpressionSyntax)
            {
                InitializerExpressionSyntax initExprSyntax = exprSyntax as InitializerExpressionSyntax;
                foreach (ExpressionSyntax exprInSyntax in initExprSyntax.Expressions)
                {
                    ParseExpressionSyntax(exprInSyntax);
                }
            }
            else if (exprSyntax is CastExpressionSyntax)
            {
                CastExpressionSyntax castExprSyntax = exprSyntax as CastExpressionSyntax;
                ParseExpressionSyntax(castExprSyntax.Expression);
            }
            else if (exprSyntax is ElementAccessExpressionSyntax)
            {
                ElementAccessExpressionSyntax eleAccessExprSyntax = exprSyntax as ElementAccessExpressionSyntax;
                // Only the accessed object is visited; the bracketed index arguments are not.
                ParseExpressionSyntax(eleAccessExprSyntax.Expression);
            }
            else if (exprSyntax is ArrayCreationExpressionSyntax)
            {
                ArrayCreationExpressionSyntax arrCreationExprSyntax = exprSyntax as ArrayCreationExpressionSyntax;
                // For "new int[3]" the initializer is null, which falls through every type test
                // harmlessly.
                ParseExpressionSyntax(arrCreationExprSyntax.Initializer);
            }
            else if (exprSyntax is ConditionalExpressionSyntax)
            {
                // conditionExpressionSyntax are calcculated as :: Condition ? a : b
                ConditionalExpressionSyntax conditionExpressionSyntax = (ConditionalExpressionSyntax)exprSyntax;
                // Only the condition is visited; the two result branches are not.
                ParseExpressionSyntax(conditionExpressionSyntax.Condition);
            }
            else
            {
            }
    }

    private void IncrementorsParse(SeparatedSyntaxList<ExpressionSyntax> lstExpression)
    {
        foreach (var expression in lstExpression)
        {
            ParseExpressionSyntax(expression);
        }
    }

    private Boolean CompileMethod()
    {
        // The replacer ignores the rewritten node and returns the stored literal for the original
        // key node.
        CompilationUnitSyntax completeCompileUnitSyntax = _RootSyntax.ReplaceNodes(_Lookup.Keys, (s, d) => _Lookup[s]);

        CSharpCodeProvider provider = new CSharpCodeProvider();

        CompilerParameters parameters = new CompilerParameters();
        // Produces an in-memory library rather than an executable file, so there is no entry point
        // and the type is read from CompiledAssembly.
        parameters.GenerateInMemory = true;
        parameters.GenerateExecutable = false;
        parameters.ReferencedAssemblies.Add("System.dll");
        // Referencing the running assembly lets expression text use types defined in this program.
        parameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
        parameters.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
        parameters.ReferencedAssemblies.Add("System.Core.dll");

        _Results = provider.
            CompileAssemblyFromSource(parameters, new string[] { completeCompileUnitSyntax.ToString() });

        // Warnings count as failure too. For example, a statement after "return 1;" raises an
        // unreachable-code warning, so GetExpressionValue returns null.
        if (!_Results.Errors.HasErrors && !_Results.Errors.HasWarnings)
        {
            Assembly testClassAssembly = _Results.CompiledAssembly;
            // GetType returns null if the generated names change, and
            // ParseExpressionWithSourceValue then returns null.
            _Program = testClassAssembly.GetType("Ixtalio.ExpressionValidation");
        }
        else
        {
            return false;
        }
        return true;
    }

}
