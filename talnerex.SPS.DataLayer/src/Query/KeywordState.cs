namespace talnerex.SPS.DataLayer.Query
{
  using talnerex.SPS.DataLayer.Query.TokenParser;

  /// <summary>
  /// The state of a statemachine
  /// </summary>
  /// <typeparam name="T">type of the expression to create if the match is successful</typeparam>
	internal class KeywordState <T> where T : IKeywordStateEnabled<T> 
	{
		private bool isFinalState;
		private bool hasAlternativeFinalState;
		private bool hasSubState;
		private readonly KeywordState<T>[] stateTable;
		private T expression;

    /// <summary>
    /// Constructor
    /// </summary>
		public KeywordState()
		{
			this.hasSubState = false;
			this.isFinalState = false;
			this.hasAlternativeFinalState = false;
			this.stateTable = new KeywordState<T>[27];
		}
		
    /// <summary>
    /// Adds the specified keyword.
    /// </summary>
    /// <param name="keyword">The keyword.</param>
    /// <param name="expression">The expression to return when the state machine has reached the final state</param>
    public void Add(string keyword, T expression)
		{
			Add(keyword,0,expression);
		}

    /// <summary>
    /// Construct the state machine
    /// </summary>
    /// <param name="keyword">keyword to parse</param>
    /// <param name="position">position at which parse should begin</param>
    /// <param name="expression">expression to return when the parser end in a final state</param>
    public void Add(string keyword, int position, T expression)
		{
			// Runs past the end of the keyword without a terminating '#' leave no final state, so
			// such keywords never match.
			if (!(position < keyword.Length)) return;

			// '#' marks the end of a keyword; this node becomes final and returns the expression
			// given.
			if (keyword[position] == '#')
			{
				this.isFinalState = true;
				// A node that is both final and continues to longer keywords must try the longer
				// match first.
				if (this.hasSubState) this.hasAlternativeFinalState = true;
				this.expression = expression;
			}
			else if (char.IsLetter(keyword,position) || keyword[position] == ' ')
			{
				if (this.isFinalState) this.hasAlternativeFinalState = true;
				int child = 0;
				// Letters map case-insensitively to 1..26 ('A' is 65, minus 64 gives 1); a space
				// keeps child 0.
				if (keyword[position] != ' ')
					child = char.ToUpperInvariant(keyword[position])-64;

				// Letters outside A to Z (such as umlauts) are silently ignored, so that keyword
				// is not added.
				if (child < 0 || child > 26)return;
				if (this.stateTable[child] == null)
				{
					this.stateTable[child] = new KeywordState<T>();
				}
				this.hasSubState = true;
				this.stateTable[child].Add(keyword,position + 1, expression);
			}
		}

    /// <summary>
    /// Parse the parse string 
    /// </summary>
    /// <param name="parseString">string to parse</param>
    /// <param name="position">position at which parsing should begin</param>
    /// <returns>expression which was created when reaching the final state, null if the parse fails</returns>
		public T match(string parseString, ref int position)
		{
			if (this.isFinalState)
			{
				// Longest match wins: the longer keyword is tried on a copy of the position, and
				// the position moves only if it succeeds.
				if (this.hasAlternativeFinalState)
				{
					int oldPosition = position;
					T expression = TryMatch(parseString,ref oldPosition);
					
					if (expression != null)
					{
						position = oldPosition;
						return expression;
					}
				}
				// A keyword matches only at a word boundary: end of text or a character that is
				// not a letter, digit or underscore. "ANDX" does not match AND.
				if ((parseString.Length <= position) || (!char.IsLetter(parseString,position) &&
					 !char.IsDigit(parseString,position) && parseString[position] != '_'))
				{
					if (this.expression != null)
						return this.expression.ConstructCopy(parseString,ref position); 
				}
				return default(T);
			}
			return TryMatch(parseString,ref position);
		}
    /// <summary>
    /// Try to match a key word
    /// </summary>
    /// <param name="parseString">The parse string.</param>
    /// <param name="position">The position.</param>
    /// <returns>The constructed Expression</returns>
		private T TryMatch(string parseString, ref int position)
		{
			if (!(parseString.Length > position)) return default(T);
				
			// Lowercase letters match too, because the character is upper-cased before mapping.
			int child = char.ToUpperInvariant(parseString[position])-64;
			if (child < 1 || child > 26)
			{
				// A non-letter may only be whitespace leading into a space transition; any other
				// character ends the match.
				if (WhiteSpaceParser.SkipWhiteSpace(parseString,ref position) && (this.stateTable[0] != null))
				{
					do
					{
						// Returns no match if whitespace runs to the end of the text.
						if (!(parseString.Length > position)) return default(T); 
						position++;
					} while (WhiteSpaceParser.SkipWhiteSpace(parseString,ref position));
					return this.stateTable[0].match(parseString,ref position);
				}
				return default(T);
			}

			if (this.stateTable[child] != null)
			{
				position++;
				return this.stateTable[child].match(parseString,ref position);
			}
			return default(T);
		}
	}
}
