/*
 * A node of the formula tree that EvalExpr builds and evaluates: Expr holds the node's text,
 * ElementType its kind, and ChildNodes its ordered children. A node counts as an operator only
 * when it is typed Operator and its Expr is an id found in EvalExpr.Operators.
 */
using System;
using System.Collections;
using System.Linq;

using EldaRo.CalrivexBase;
using EldaRo.ToolCommon.StringModel;


namespace EldaRo.Expr
{
    public class ExprObject
    {
        public ExprObject(string pcExpr)
        {
            Expr = "";
            Value = "";
            ChildNodes = new ArrayList();

            Expr = pcExpr;
            ElementType = ExprElements.Expression;
        }

        public ExprObject(string pcExpr, ExprElements poElementType)
        {
            Expr = "";
            Value = "";
            ChildNodes = new ArrayList();

            Expr = pcExpr;
            ElementType = poElementType;
        }

        public void AddChild(ExprObject poNode)
        {
            ChildNodes.Add(poNode);
        }

        /// <summary>
        /// Deep copy of text, type and children. Value is not copied and starts empty.
        /// </summary>
        public ExprObject Clone()
        {
            ExprObject r = new ExprObject(Expr, ElementType);
            foreach (ExprObject t in ChildNodes)
            {
                r.ChildNodes.Add(t.Clone());
            }
            return r;
        }

        /// <summary>
        /// Checks direct children only, comparing ids after StringHelper.UAndT on both sides.
        /// </summary>
        public bool ContainOp(string pcOpId)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                ExprOperator eo = GetChild(i).GetOperator();
                if ((eo != null) && StringHelper.UAndT(eo.Id) == StringHelper.UAndT(pcOpId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An index out of range gives null instead of throwing; EvalExpr.Evaluate relies on this
        /// when an operator comes last.
        /// </summary>
        public ExprObject GetChild(int piIndex)
        {
            ExprObject retValue = null;
            if (piIndex >= 0 && piIndex < this.ChildNodes.Count)
            {
                retValue = (ExprObject)this.ChildNodes[piIndex];
            }
            return retValue;
        }

        /// <summary>
        /// Looks Expr up as an id in EvalExpr.Operators. A node of any other type gives null.
        /// </summary>
        public ExprOperator GetOperator()
        {
            ExprOperator retValue = null;
            if (ElementType == ExprElements.Operator)
            {
                retValue = (ExprOperator)EvalExpr.Operators[Expr];
            }
            return retValue;
        }

        public void InsertChildAt(ExprObject poNode, int piIndex)
        {
            ChildNodes.Insert(piIndex, poNode);
        }

        public void RemoveChildAt(int piIndex)
        {
            ChildNodes.RemoveAt(piIndex);
        }

        /// <summary>
        /// Debug text such as "Operator---+".
        /// </summary>
        public override string ToString()
        {
            return ElementType + "---" + Expr;
        }

        public int ChildCount => ChildNodes.Count;

        public ArrayList ChildNodes { get; }

        public ExprElements ElementType { get; set; }

        public string Expr { get; set; }

        /// <summary>
        /// Recomputed through GetOperator on each read.
        /// </summary>
        public bool IsOperator => GetOperator() != null;

        public string Value { get; set; }
    }
}
