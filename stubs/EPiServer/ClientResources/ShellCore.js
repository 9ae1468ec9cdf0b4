// Stand-in of the CMS shell script: the web components that admin views use.
customElements.define("optimizely-typography", class extends HTMLElement {
    connectedCallback() {
        this.textContent = this.getAttribute("text") ?? "";
    }
});

customElements.define("optimizely-button", class extends HTMLElement {
    connectedCallback() {
        const button = document.createElement("button");
        button.type = "button";
        button.textContent = this.getAttribute("text") ?? "";
        button.addEventListener("click", () => this.dispatchEvent(new CustomEvent("onClick")));
        this.replaceChildren(button);
    }
});

// Lists the pages of the content tree; choosing one fires "onNodeSelected" with {contentLink: id}.
customElements.define("optimizely-content-tree", class extends HTMLElement {
    async connectedCallback() {
        const nodes = await (await fetch("/EPiServer/Shell/ContentTree")).json();
        const ids = new Set(nodes.map(n => n.id));
        const list = isChild => {
            const ul = document.createElement("ul");
            nodes.filter(isChild).forEach(node => {
                const li = document.createElement("li");
                const link = document.createElement("a");
                link.href = "#";
                link.textContent = `${node.name ?? ""} (${node.id})`;
                link.addEventListener("click", event => {
                    event.preventDefault();
                    this.querySelectorAll("a").forEach(a => a.style.fontWeight = "");
                    link.style.fontWeight = "bold";
                    this.dispatchEvent(new CustomEvent("onNodeSelected", { detail: { contentLink: node.id } }));
                });
                li.append(link);
                const children = list(n => n.parentId === node.id);
                if (children.childElementCount) li.append(children);
                ul.append(li);
            });
            return ul;
        };
        this.replaceChildren(list(n => !ids.has(n.parentId)));
    }
});
