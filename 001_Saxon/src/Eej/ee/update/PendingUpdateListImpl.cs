/*
 * Collects the update actions produced by an updating expression, checks them for conflicts as
 * they arrive and again before applying, and then applies them to mutable trees in a fixed order.
 * add sorts each action: node-level actions go into per-phase lists, while actions on attributes
 * are grouped under their owning element, so that their combined effect on attribute names can be
 * checked and applied together. apply runs phases 0 to 5, then the grouped attribute actions, then
 * put actions, and finally clears the key indexes of changed documents and can validate them in
 * place. Conflicting renames, replacements or put URIs are detected in shared sets, so a second
 * action on the same target fails as soon as it is added.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.validate;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
namespace Saxon.Eej.ee.update
{
	public class PendingUpdateListImpl : PendingUpdateList
	{
		/// <summary>
		/// Schema handed to the in-situ validator when apply is called with strict or lax
		/// validation.
		/// </summary>
		private readonly Schema schema;

		/// <summary>
		/// Maps a phase number to its actions in arrival order; attribute-level actions are kept in
		/// attributeActions instead.
		/// </summary>
		private readonly IntHashMap<IList<PendingUpdateAction>> lists = new IntHashMap<IList<PendingUpdateAction>>(7);

		/// <summary>
		/// Roots of every tree that will change; after apply these have their indexes reset and may
		/// be validated, and callers can inspect them beforehand through getAffectedTrees.
		/// </summary>
		private readonly ISet<MutableNodeInfo> affectedTrees = new HashSet<MutableNodeInfo>();

		private readonly ISet<NodeInfo> renamedNodes = new HashSet<NodeInfo>();

		/// <summary>
		/// Holds both nodes replaced whole and old attributes of attribute replacements, so either
		/// kind of replacement conflicts with the other on the same node (XUDY0016).
		/// </summary>
		private readonly ISet<NodeInfo> replacedNodes = new HashSet<NodeInfo>();

		private readonly ISet<NodeInfo> replacedValueNodes = new HashSet<NodeInfo>();

		/// <summary>
		/// Per target element, the prefix bindings that pending updates will introduce; used to
		/// detect two updates binding one prefix to different URIs.
		/// </summary>
		private readonly IDictionary<NodeInfo, NamespaceMap> newNamespaceBindings = new Dictionary<NodeInfo, NamespaceMap>();

		private readonly ISet<string> putURIs = new HashSet<string>();

		/// <summary>
		/// Owning element to its attribute deletes, renames, replacements and inserts; these are
		/// checked together by finalCheck and applied by applyAttributeActions.
		/// </summary>
		private readonly IDictionary<NodeInfo, IList<PendingUpdateAction>> attributeActions = new Dictionary<NodeInfo, IList<PendingUpdateAction>>();

		/// <summary>
		/// Packages whose key managers must drop their indexes for changed documents.
		/// </summary>
		private readonly ISet<PackageData> packages = new HashSet<PackageData>();

		public PendingUpdateListImpl(Schema schema)
		{
			this.schema = schema;
		}

		/// <summary>
		/// Records an action, and the tree it changes, after its conflict checks. Renaming or
		/// replacing the same node twice, or replacing the value of the same node twice, throws at
		/// once. Actions of any other type only register their package.
		/// </summary>
		public void @add(PendingUpdateAction action)
		{
			// The tree that an update changes is known before it is applied, so that callers can
			// check it first; put changes no tree.
			if (!(action is PutAction) && action.getTargetNode().getRoot() is MutableNodeInfo root)
			{
				// Put actions are excluded by the condition, so writing a document out never marks
				// its tree as changed.
				affectedTrees.Add(root);
			}
			// The phase list is created before the type is examined, so a phase can end up with an
			// empty list when the action goes to attributeActions; apply handles that.
			int phase = action.getApplyPhase();
			if (lists.@get(phase) == null)
			{
				lists.put(phase, new List<PendingUpdateAction>(4));
			}
			// The order of these type tests decides the branch; an action matching an earlier test
			// never reaches a later one.
			if (action is RenameAction)
			{
				if (!renamedNodes.Add(action.getTargetNode()))
				{
					throw conflict("rename", "XUDY0015", action.getTargetNode());
				}
				NodeName newName = ((RenameAction)action).getNewName();
				// The new name's prefix and URI form the binding that must not clash with bindings
				// already on the element or with other pending updates.
				NamespaceBinding nsCode = new NamespaceBinding(newName.getPrefix(), newName.getNamespaceUri());
				NodeInfo target = action.getTargetNode();
				int kind = target.getNodeKind();
				// For an attribute the namespace check runs against the owning element, and the
				// action is queued with that element's attribute actions rather than in a phase
				// list.
				if (kind == Type.ATTRIBUTE)
				{
					NodeInfo parent = (NodeInfo)target.getParent();
					addAttributeAction(parent, action);
					target = parent;
				}
				else
				{
					if (kind == Type.PROCESSING_INSTRUCTION)
					{
						// Processing-instruction names carry no namespace, and a null target makes
						// checkForNamespaceConflict return without checking.
						target = null;
					}
				}
				checkForNamespaceConflict(target, kind, nsCode, action);
				if (kind != Type.ATTRIBUTE)
				{
					lists.@get(phase).Add(action);
				}
			}
			else
			{
				if (action is ReplaceNodeAction)
				{
					// HashSet.Add returns false when the node is already present, which marks a
					// second replace of the same node.
					if (!replacedNodes.Add(action.getTargetNode()))
					{
						throw conflict("replace", "XUDY0016", action.getTargetNode());
					}
					lists.@get(phase).Add(action);
				}
				else
				{
					if (action is ReplaceAttributeAction)
					{
						// The target node here is the element owning the replaced attribute.
						NodeInfo element = action.getTargetNode();
						NodeInfo oldAtt = ((ReplaceAttributeAction)action).getOldAttribute();
						if (!replacedNodes.Add(oldAtt))
						{
							throw conflict("replace", "XUDY0016", oldAtt);
						}
						addAttributeAction(element, action);
						NodeName oldAttName = NameOfNode.makeName(oldAtt);
						foreach (AttributeInfo newAtt in ((ReplaceAttributeAction)action).getNewAttributes())
						{
							// A new attribute with the same name as the old one introduces no new
							// binding, so only changed names are checked.
							if (!newAtt.getNodeName().Equals(oldAttName))
							{
								NamespaceBinding nsCode = new NamespaceBinding(newAtt.getNodeName().getPrefix(), newAtt.getNodeName().getNamespaceUri());
								checkForNamespaceConflict(element, Type.ATTRIBUTE, nsCode, action);
							}
						}
					}
					else
					{
						if (action is ReplaceValueAction)
						{
							if (!replacedValueNodes.Add(action.getTargetNode()))
							{
								throw conflict("replace the value of", "XUDY0017", action.getTargetNode());
							}
							lists.@get(phase).Add(action);
						}
						else
						{
							if (action is InsertAttributeAction)
							{
								NodeName name = ((InsertAttributeAction)action).getAttributeName();
								NamespaceBinding nsCode = new NamespaceBinding(name.getPrefix(), name.getNamespaceUri());
								NodeInfo target = action.getTargetNode();
								// Recorded under the element first; if the namespace check then
								// throws, the action remains in attributeActions.
								addAttributeAction(target, action);
								checkForNamespaceConflict(target, Type.ATTRIBUTE, nsCode, action);
							}
							else
							{
								if (action is InsertAction)
								{
									lists.@get(phase).Add(action);
								}
								else
								{
									if (action is DeleteAction)
									{
										NodeInfo target = action.getTargetNode();
										// An attribute delete is grouped under its element so its
										// effect on name counts is seen by checkAttributeActions;
										// an attribute with no parent is recorded nowhere.
										if (target.getNodeKind() == Type.ATTRIBUTE)
										{
											NodeInfo parent = (NodeInfo)target.getParent();
											if (parent != null)
											{
												addAttributeAction(parent, action);
											}
										}
										else
										{
											lists.@get(phase).Add(action);
										}
									}
									else
									{
										if (action is PutAction)
										{
											lists.@get(phase).Add(action);
										}
									}
								}
							}
						}
					}
				}
			}
			// Registering the package for every action means key indexes of any package that
			// issued an update get cleared after apply.
			packages.Add(action.getOriginator().getPackageData());
		}

		private void addAttributeAction(NodeInfo element, PendingUpdateAction action)
		{
			// Creates the element's list on first use with capacity 2, then appends.
			MapUtils.ComputeIfAbsent(attributeActions, element, (NodeInfo k) => new List<PendingUpdateAction>(2)).Add(action);
			packages.Add(action.getOriginator().getPackageData());
		}

		public void addPutAction(NodeInfo node, string uri, Expression originator)
		{
			// The URI is reserved before the action is built, so a second put to it fails with
			// XUDY0031 without creating an action.
			if (!putURIs.Add(uri))
			{
				throw new XPathException("Cannot put() two documents to the same URI (" + uri + ")").withErrorCode
					("XUDY0031").withLocation(originator.getLocation());
			}
			PutAction action = new PutAction(node, uri);
			action.setOriginator(originator);
			// add files the action under phase 6 and does not mark its tree as affected.
			add(action);
		}

		/// <summary>Test to see if the update would create conflicting namespace bindings (duplicate prefix, different uri)
		/// on the target node.</summary>
		/// <param name="targetNode">the intended target node</param>
		/// <param name="nodeKind">the type of node</param>
		/// <param name="nsCode">the new namespace binding</param>
		/// <param name="action">the update action, used to report the location of errors</param>
		/// <exception cref="XPathException">if there is a conflict</exception>
		private void checkForNamespaceConflict(NodeInfo targetNode, int nodeKind, NamespaceBinding nsCode
			, PendingUpdateAction action)
		{
			if (targetNode == null)
			{
				// A null target comes from a processing-instruction rename and needs no check.
				return;
			}
			// Only elements can bind the default namespace; for an attribute name with no prefix
			// there is no binding to check.
			if (nodeKind != Type.ELEMENT && nsCode.getPrefix().Length == 0)
			{
				return;
			}
			string prefix = nsCode.getPrefix();
			NamespaceUri uri = nsCode.getNamespaceUri();
			NamespaceUri existing = targetNode.getAllNamespaces().getNamespaceUri(prefix);
			// An existing empty URI is not treated as a conflict; for example, prefix p bound to
			// one URI on the element and renamed into another URI throws XUDY0023.
			if (existing != null && !existing.isEmpty() && !existing.Equals(uri))
			{
				throw new XPathException("An update action creates a namespace binding that conflicts with an existing namespace binding on the same target element"
					).withErrorCode("XUDY0023").withLocation(action.getOriginator().getLocation());
			}
			NamespaceMap bindings = MapUtils.Get(newNamespaceBindings, targetNode);
			if (bindings == null)
			{
				// First pending binding for this element starts a new map.
				bindings = NamespaceMap.of(prefix, uri);
				MapUtils.Put(newNamespaceBindings, targetNode, bindings);
				return;
			}
			NamespaceUri existingUri = bindings.getNamespaceUri(prefix);
			if (existingUri == null)
			{
				// put returns a map, which is stored back under the element so the added binding
				// is kept.
				bindings = bindings.put(prefix, uri);
				MapUtils.Put(newNamespaceBindings, targetNode, bindings);
				return;
			}
			// Same prefix with the same URI from two updates is accepted; a different URI throws
			// XUDY0024.
			if (!existingUri.Equals(uri))
			{
				throw new XPathException("Two updates create conflicting namespace bindings on the same target node").withErrorCode
					("XUDY0024").withLocation(action.getOriginator().getLocation());
			}
		}

		/// <summary>
		/// Builds the error but does not throw; callers throw it so the stack trace starts in add.
		/// </summary>
		private XPathException conflict(string action, string errorCode, NodeInfo node)
		{
			int kind = node.getNodeKind();
			string name = NodeKindType.describe(kind);
			if (kind == Type.ELEMENT)
			{
				name = Err.wrap(node.getDisplayName(), Err.ELEMENT) + " " + name;
			}
			else
			{
				if (kind == Type.ATTRIBUTE)
				{
					name = Err.wrap(node.getDisplayName(), Err.ATTRIBUTE) + " " + name;
				}
			}
			string message = "Update conflict: two attempts to " + action + " the same " + name + " node";
			// A line number of -1 means none is known, so the location suffix is left out.
			if (node.getLineNumber() != -1)
			{
				message += ". Node at line " + node.getLineNumber().ToString() + " of " + node.getSystemId();
			}
			return new XPathException(message, errorCode);
		}

		/// <exception cref="XPathException"/>
		private void finalCheck()
		{
			// Runs before any action is applied, so attribute counts start from the element's
			// current attributes; the element's root is added to the affected trees here as well.
			foreach (KeyValuePair<NodeInfo, IList<PendingUpdateAction>> entry in attributeActions)
			{
				MutableNodeInfo element = (MutableNodeInfo)entry.Key;
				checkAttributeActions(element, entry.Value);
				affectedTrees.Add((MutableNodeInfo)element.getRoot());
			}
		}

		/// <exception cref="XPathException"/>
		public void apply(XPathContext context, int validationMode)
		{
			// Locking on the list keeps two apply calls on one instance from interleaving.
			lock (this)
			{
				// Name clashes among attributes are detected before any change, so a failing list
				// leaves trees unmodified by attribute actions.
				finalCheck();
				// Phases 0 to 5 run in ascending order; put actions use phase 6 and are excluded
				// by this bound so they run last.
				for (int i = 0; i < 6; i++)
				{
					ICollection<PendingUpdateAction> list = lists.@get(i);
					if (list != null)
					{
						foreach (PendingUpdateAction action in list)
						{
							action.apply(context, affectedTrees);
						}
					}
				}
				foreach (KeyValuePair<NodeInfo, IList<PendingUpdateAction>> entry in attributeActions)
				{
					MutableNodeInfo element = (MutableNodeInfo)entry.Key;
					// An element deleted during the phase lists gets none of its attribute
					// actions.
					if (!element.isDeleted())
					{
						applyAttributeActions(element, entry.Value);
						affectedTrees.Add((MutableNodeInfo)element.getRoot());
					}
				}
				// Put runs after every tree change so the serialized documents reflect the
				// updates.
				ICollection<PendingUpdateAction> putActions = lists.@get(PutAction.PHASE);
				if (putActions != null)
				{
					foreach (PendingUpdateAction action in putActions)
					{
						action.apply(context, affectedTrees);
					}
				}
				// Only document roots have key indexes to clear; other roots are skipped here but
				// still validated below.
				foreach (MutableNodeInfo root in affectedTrees)
				{
					if (root is MutableDocumentInfo)
					{
						foreach (PackageData pack in packages)
						{
							pack.getKeyManager().clearDocumentIndexes(root.getTreeInfo());
						}
						((MutableDocumentInfo)root).resetIndexes();
					}
				}
				// Any other validation mode leaves the updated trees unvalidated.
				if (validationMode == Validation.STRICT || validationMode == Validation.LAX)
				{
					foreach (MutableNodeInfo mnode in affectedTrees)
					{
						InSituValidator validator = new InSituValidator(mnode, schema, validationMode);
						validator.validate();
					}
				}
			}
		}

		/// <exception cref="XPathException"/>
		private void checkAttributeActions(MutableNodeInfo element, IList<PendingUpdateAction> actions)
		{
			// Counts how many attributes of each name the element will have once all its pending
			// actions are applied.
			IDictionary<NodeName, int> countMap = new Dictionary<NodeName, int>();
			SequenceIterator atts = element.iterateAttributeAxis(AnyGNode.TEST);
			NodeInfo att;
			while ((att = (NodeInfo)atts.next()) != null)
			{
				// Each existing attribute name starts at a count of 1.
				MapUtils.Put(countMap, NameOfNode.makeName(att), 1);
			}
			foreach (PendingUpdateAction action in actions)
			{
				// Counts are not decremented below 0, so deleting an attribute twice cannot hide
				// an extra insert.
				if (action is DeleteAction)
				{
					NodeName name = NameOfNode.makeName(action.getTargetNode());
					int count = MapUtils.GetOrDefault(countMap, name, 0);
					if (count > 0)
					{
						MapUtils.Put(countMap, name, count - 1);
					}
				}
				else
				{
					// Example: with @a deleted and @b renamed to a, @a goes 1 to 0, @b goes 1 to
					// 0, then @a goes 0 to 1, so no clash.
					if (action is RenameAction)
					{
						NodeName name = NameOfNode.makeName(action.getTargetNode());
						int count = MapUtils.GetOrDefault(countMap, name, 0);
						if (count > 0)
						{
							MapUtils.Put(countMap, name, count - 1);
						}
						name = ((RenameAction)action).getNewName();
						count = MapUtils.GetOrDefault(countMap, name, 0);
						MapUtils.Put(countMap, name, count + 1);
					}
					else
					{
						if (action is ReplaceAttributeAction)
						{
							NodeName name = NameOfNode.makeName(((ReplaceAttributeAction)action).getOldAttribute(
								));
							int count = MapUtils.GetOrDefault(countMap, name, 0);
							if (count > 0)
							{
								MapUtils.Put(countMap, name, count - 1);
							}
							foreach (AttributeInfo att2 in ((ReplaceAttributeAction)action).getNewAttributes())
							{
								name = att2.getNodeName();
								count = MapUtils.GetOrDefault(countMap, name, 0);
								MapUtils.Put(countMap, name, count + 1);
							}
						}
						else
						{
							// Example: inserting @a on an element that already has @a gives a
							// count of 2 and the error below.
							if (action is InsertAttributeAction)
							{
								NodeName name = ((InsertAttributeAction)action).getAttributeName();
								int count = MapUtils.GetOrDefault(countMap, name, 0);
								MapUtils.Put(countMap, name, count + 1);
							}
						}
					}
				}
			}
			foreach (NodeName name2 in MapUtils.KeySet(countMap))
			{
				int count = MapUtils.Get(countMap, name2);
				// Any name counted more than once means duplicate attributes; the message writes
				// "two" for 2 and the number otherwise.
				if (count > 1)
				{
					throw new XPathException("After applying all updates, the element at " + Navigator.getPath
						(element) + " would have " + (count == 2 ? "two" : (object)count) + " attributes named " + name2.getStructuredQName()
						.getEQName(), "XUDY0021");
				}
			}
		}

		/// <exception cref="XPathException"/>
		private void applyAttributeActions(MutableNodeInfo element, IList<PendingUpdateAction> actions)
		{
			// Deletes run first, freeing names that later renames, replacements and inserts may
			// use.
			foreach (PendingUpdateAction action in actions)
			{
				if (action is DeleteAction)
				{
					((MutableNodeInfo)action.getTargetNode()).delete();
				}
			}
			// Old attributes of replacements are removed before their new attributes are added
			// below.
			foreach (PendingUpdateAction action in actions)
			{
				if (action is ReplaceAttributeAction)
				{
					((MutableNodeInfo)((ReplaceAttributeAction)action).getOldAttribute()).delete();
				}
			}
			// Maps a renamed attribute to its intended name when that name was still taken at
			// rename time.
			IDictionary<MutableNodeInfo, NodeName>? mappedActionsToFixLaterSinceAlreadyInUse = null;
			/* <@id -> [@id1, @id]> <rename @id1 @id> <rename @id @idx> must be done in reverse order. */
			foreach (PendingUpdateAction action in actions)
			{
				if (action is RenameAction)
				{
					NodeName newName = ((RenameAction)action).getNewName();
					NodeName fixedNewName = null;
					/* <@id -> [@id1, @id]> <rename @id1 @id> <rename @id @idx> must be done in reverse order. */
					if (element.getAttributeValue(newName.getNamespaceUri(), newName.getLocalPart()) != null)
					{
						// Seeks the smallest suffix from 1 whose name is free on the element, and
						// renames to it temporarily.
						int ix = 1;
						/* Must avoid the case <@id -> [@id1, @id2]> <rename @id1 @id2> <rename @id2 @idx> becoming
						<@id, @id2> <@id2, @idx> */
						while (true)
						{
							// Example: attributes @id1 and @id, renaming @id1 to id and @id to
							// idx: id is taken, id1 is taken by the node itself, so @id1 becomes
							// id2; @id then becomes idx, and the fix-up renames id2 to id.
							string candidateLocalName = newName.getLocalPart() + ix.ToString();
							string ckecker = element.getAttributeValue(newName.getNamespaceUri(), candidateLocalName);
							if (ckecker == null)
							{
								fixedNewName = new FingerprintedQName(newName.getPrefix(), newName.getNamespaceUri(), candidateLocalName
									);
								break;
							}
							ix++;
						}
						if (mappedActionsToFixLaterSinceAlreadyInUse == null)
						{
							mappedActionsToFixLaterSinceAlreadyInUse = new Dictionary<MutableNodeInfo, NodeName>();
						}
						MapUtils.Put(mappedActionsToFixLaterSinceAlreadyInUse, (MutableNodeInfo)action.getTargetNode(), newName
							);
						// The action's node is renamed to the temporary name now, and to its
						// intended name after all other renames are done.
						newName = fixedNewName;
					}
					((MutableNodeInfo)action.getTargetNode()).rename(newName, ((RenameAction)action)
						.isInheritNamespaces());
				}
			}
			if (mappedActionsToFixLaterSinceAlreadyInUse != null)
			{
				foreach (KeyValuePair<MutableNodeInfo, NodeName> entry in mappedActionsToFixLaterSinceAlreadyInUse)
				{
					// By now the earlier holder of the intended name has been renamed away, so the
					// final name is free.
					entry.Key.rename(entry.Value, true);
					/* Assuming all old name/namespace of '<rename @id1 @id>' are preserved when renaming @id to something else. */
				}
			}
			// New attributes from replacements are added after the renames, so a freshly renamed
			// name cannot collide with them.
			foreach (PendingUpdateAction action in actions)
			{
				if (action is ReplaceAttributeAction)
				{
					foreach (AttributeInfo att in ((ReplaceAttributeAction)action).getNewAttributes())
					{
						element.addAttribute(att.getNodeName(), att.getType(), att.getValue(), 0, ((ReplaceAttributeAction)action
							).isInheritNamespaces());
					}
				}
			}
			foreach (PendingUpdateAction action in actions)
			{
				if (action is InsertAttributeAction)
				{
					InsertAttributeAction ins = (InsertAttributeAction)action;
					element.addAttribute(ins.getAttributeName(), ins.getNewTypeCode(), ins.getNewStringValue(), 0, ((InsertAttributeAction
						)action).isInheritNamespaces());
				}
			}
			// The element's attributes changed, so its type annotation no longer holds.
			element.removeTypeAnnotation();
		}

		/// <summary>
		/// Returns the live set, which apply keeps adding to.
		/// </summary>
		public ISet<MutableNodeInfo> getAffectedTrees()
		{
			return affectedTrees;
		}
	}
}
